using UnityEngine;
using System.Collections.Generic;
using QuateVia;

/// <summary>
/// Updates all relative scalers and positioners spawned in a scene on LateUpdate. Avoids relative updaters
/// updating multiple times (e.g. when UpdateConstraints) on resolution change (which causes major performance degradation).
/// </summary>
public class RelativeTransformerUpdater : MonoBehaviour
{
    /// <summary>
    /// Single shared updater, created lazily by Instance; Unregister checks this field directly so
    /// it never spawns one.
    /// </summary>
    private static RelativeTransformerUpdater instance = null;

    /// <summary>
    /// List containing RelativeScalers that need to be updated.
    /// </summary>
    private List<RelativeScaler> transformerRescalers;
    private List<RelativePositioner> transformerPositioners;

    /// <summary>
    /// Cached flag indicating whether the List of RelativeScalers is in need of an Update.
    /// </summary>
    private bool requiresUpdate = true;

    public static RelativeTransformerUpdater Instance
    {
        get
        {
            if (instance == null)
            {
                //If you're hitting a breakpoint here, it's likely because you're instantiating RelativeTransformerUpdater during LateExit (odd),
                //or there's a small chance a Game object got instantiated after the game exited. Neither are valid reasons to spawn this.
                //Call Instance before you're notified of Exit in the Game object.
                if(Game.Exited) throw new System.Exception("Trying to instantiate RelativeTransformerUpdater after game has exited");

                var go = new GameObject("RelativeTransformerUpdater");
                instance = go.AddComponent<RelativeTransformerUpdater>();
            }
            return instance;
        }
    }

    RelativeTransformerUpdater() { }

    private void Awake()
    {
        transformerRescalers = new List<RelativeScaler>();
        transformerPositioners = new List<RelativePositioner>();
    }

    private void Start()
    {
        ResolutionChange.Instance.AttachListener(Invalidate, true);
    }

    private void OnDestroy() {
        // After exit the ResolutionChange singleton may already be gone, so detaching is skipped.
        if(!Game.Exited) ResolutionChange.DetachListener(Invalidate);
    }

    private static void UpdateTransformer(RelativeTransformerBase transformer) {
        if (transformer != null && transformer.enabled) {
            transformer.OrderedBaseUpdate();
        }
    }

    private void LateUpdate()
    {
        int iterations = 0;

        // Each pass clears the flag; any invalidation raised while updating (a transformer's
        // change event, a registration) forces another pass. The cap of 100 stops a pair of
        // transformers that keep invalidating each other from hanging the frame.
        while (requiresUpdate && ++iterations < 100)
        {
            requiresUpdate = false;

            if (transformerRescalers != null) {
                // Update all rescalers first. This will cause the rescalers to propagate their modification
                // to the appropriate objects
                for(int i = 0; i < transformerRescalers.Count; i++) {
                    var transformer = transformerRescalers[i];
                    UpdateTransformer(transformer);
                }

                // Positioners run only once the rescalers finished a pass without invalidating, so
                // positions are computed from settled sizes.
                if(!requiresUpdate) {
                    for(int i = 0; i < transformerPositioners.Count; i++) {
                        var transformer = transformerPositioners[i];
                        UpdateTransformer(transformer);
                    }
                }
            }
        }

        if (iterations >= 100) {
            Debug.LogError("Too many updates on relative updater!");
        }
    }

    public void Register(RelativeTransformerBase transformer)
    {
        bool shouldChangesListener = false;
        if (transformer is RelativeScaler) {
            RelativeScaler rescaler = transformer as RelativeScaler;
            // A transformer already in the list is not added twice and does not get its change
            // handler attached a second time, so one change raises one invalidation.
            if (!transformerRescalers.Contains(rescaler)) {
                transformerRescalers.Add(rescaler);
            } else {
                shouldChangesListener = true;
            }
        } else if(transformer is RelativePositioner) {
            RelativePositioner rescaler = transformer as RelativePositioner;
            if(!transformerPositioners.Contains(rescaler)) {
                transformerPositioners.Add(rescaler);
            } else {
                shouldChangesListener = true;
            }
        }

        if (!shouldChangesListener) {
            transformer.ChangedListeners += HandleRelativeTransformerChanged;
            Invalidate();
        }
    }

    public static void Unregister(RelativeTransformerBase transformer) {
        if(instance != null) {
            bool removed = false;
            if(transformer is RelativeScaler) removed = instance.transformerRescalers.Remove(transformer as RelativeScaler);
            else if(transformer is RelativePositioner) removed = instance.transformerPositioners.Remove(transformer as RelativePositioner);

            // The handler is detached only when the transformer was actually in a list, mirroring
            // Register.
            if(removed) {
                transformer.ChangedListeners -= instance.HandleRelativeTransformerChanged;
                instance.Invalidate();
            }
        }
    }

    void HandleRelativeTransformerChanged(RelativeTransformerBase sender)
    {
        Invalidate();
    }

    void HandleResolutionChanged()
    {
        Invalidate();
    }

    void Invalidate()
    {
        requiresUpdate = true;
    }
}
