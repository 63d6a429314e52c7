/*
 * A test robot fills the new player form with a time-stamped name, marks it as excluded from
 * analysis and sets a research code, then clicks create once the button becomes interactable.
 * Awake finds the form on the object tagged GameController when none is assigned, and takes the
 * form's research code field when none is set. Each enable starts a run. The same name is handed
 * to PlayerSelectorRobot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.playerselector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.playercreation {

public class NewPlayerFormRobot : Robot {
    
    [SerializeField] private BasePlayerCreationForm module;
    [SerializeField] private TMP_InputField researchCodeField;

    public override void Awake() {
        base.Awake();
        if (module == null) {
            // The form is looked up only when none was assigned, as the form found on the object
            // tagged GameController.
            GameObject controller = GameObject.FindGameObjectWithTag("GameController");
            if(controller != null) {
                module = controller.GetComponent<BasePlayerCreationForm>();
            }
               
            
        }
        if (module != null && researchCodeField == null)
            researchCodeField = module.researchCodeField;
    }

    private void OnEnable() {
        StartCoroutine(RunRobot());
    }

    private static string GetRobotName()
    {
        // Local time is formatted with the year padded to four digits and the other parts to two,
        // giving robot_, the date digits, an underscore, then the time digits.
        DateTime currentTime = DateTime.Now;
        return string.Format("robot_{0}{1}{2}_{3}{4}{5}",
            currentTime.Year.ToString("D4"),
            currentTime.Month.ToString("D2"),
            currentTime.Day.ToString("D2"),
            currentTime.Hour.ToString("D2"),
            currentTime.Minute.ToString("D2"),
            currentTime.Second.ToString("D2"));
    }

    IEnumerator RunRobot() {
        string robotName = GetRobotName();
        module.playerNameField.text = robotName;
        PlayerSelectorRobot.selectPlayerName = robotName;
        module.excludeFromAnalysisToggle.isOn = true;
        if (researchCodeField != null) {
            researchCodeField.text = "robot";
        }
        // The robot waits up to one second for the button to become usable. On timeout a fresh run
        // starts, which fills the fields again with a new name.
        float timeoutTime = Time.time + 1;
        while (!module.createButton.interactable) {
            if (Time.time > timeoutTime) {
                //Try again
                StartCoroutine(RunRobot());
                yield break;
            }
            yield return null;
        }

        // The click is sent through the event system, so the button's own pointer click handler
        // runs as it would for a real press.
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(module.createButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
    }
 
}

}
