using System;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// A scene picked in the inspector, stored by name; it reads as its scene name wherever a
    /// string is expected (a missing field reads as null).
    /// </summary>
    [Serializable]
    public class SceneField
    {
        [SerializeField]
        private string sceneName;

        public SceneField(string sceneName)
        {
            this.sceneName = sceneName;
        }

        public string SceneName
        {
            get { return sceneName; }
        }

        public static implicit operator string(SceneField sceneField)
        {
            return sceneField == null ? null : sceneField.sceneName;
        }

        public override string ToString()
        {
            return sceneName;
        }
    }
}
