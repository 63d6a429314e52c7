/*
 * Serves as a base for map components that own a list of child objects and fade them. Subclasses
 * supply how one object's alpha is read and written. The Alpha property applies a value to every
 * object, or only to the current fade targets, and a GoKitLite tween drives that property over
 * time. Each fade stops the previous tween, records its targets and can destroy them once it ends.
 * Clear stops the tween and destroys all objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Prime31.GoKitLite;

using QuateVia.GraphoTools;
namespace QuateVia.levelselector.map
{
    public abstract class MapObjectContainer<T> : MonoBehaviour
        where T : MonoBehaviour
    {
        /// <summary>
        /// Id of the running alpha tween, -1 before any; stopped whenever a fade starts or Clear
        /// runs.
        /// </summary>
        protected int alphaTween = -1;
        /// <summary>
        /// Objects the Alpha setter changes; null means every contained object.
        /// </summary>
        protected IList<T> alphaTargets;
        protected bool destroyAlphaTargetsAfterFading;

        protected float currentAlpha = 1.0f;
        protected abstract float GetAlpha(T containerObject);
        protected abstract void SetAlpha(T containerObject, float alpha);
        public float Alpha {
            get {
                return currentAlpha;
            }
            set {
                // Changes no larger than Mathf.Epsilon are ignored, so setting the same value
                // again touches no object.
                if (Math.Abs(currentAlpha - value) > Mathf.Epsilon) {
                    for (var i = 0; i < containerObjects.Count; ++i) {
                        if (alphaTargets == null || alphaTargets.Contains(containerObjects[i])) {
                            SetAlpha(containerObjects[i], value);
                        }
                    }
                    currentAlpha = value;
                }
            }
        }

        protected List<T> containerObjects = new List<T>();
        public int Count {
            get {
                return containerObjects.Count;
            }
        }
        public T this[int i] {
            get {
                return containerObjects[i];
            }
            set {
                containerObjects[i] = value;
            }
        }

        public void Clear() {
            GoKitLite.instance.stopTween(alphaTween, false);
            if (alphaTargets != null) {
                alphaTargets.Clear();
            }
            foreach (var containerObject in containerObjects) {
                Destroy(containerObject.gameObject);
            }
            containerObjects.Clear();
        }

        /// <summary>
        /// Each fade runs SetAlpha as a nested coroutine, so a caller yielding on it resumes only
        /// after the fade and any destruction are done.
        /// </summary>
        public IEnumerator FadeOutAll(float duration = 0f, bool destroyAfter = false)
        {
            yield return StartCoroutine(SetAlpha(0f, duration, containerObjects, destroyAfter));
        }

        public IEnumerator FadeInAll(float duration = 0f)
        {
            yield return StartCoroutine(SetAlpha(1f, duration, containerObjects));
        }

        public IEnumerator FadeOutOnly(IList<T> onlyObjects, float duration = 0f, bool destroyAfter = false)
        {
            yield return StartCoroutine(SetAlpha(0f, duration, onlyObjects, destroyAfter));
        }

        public IEnumerator FadeInOnly(IList<T> onlyObjects, float duration = 0f)
        {
            yield return StartCoroutine(SetAlpha(1f, duration, onlyObjects));
        }

        public IEnumerator FadeOutExcept(IList<T> exceptObjects, float duration = 0f,
            bool destroyAfter = false)
        {
            // Except compares by equality and drops duplicates, giving every contained object that
            // is not in the given list.
            var targetObjects = containerObjects.Except(exceptObjects).ToList();
            yield return StartCoroutine(SetAlpha(0f, duration, targetObjects, destroyAfter));
        }

        public IEnumerator FadeInExcept(IList<T> exceptObjects, float duration = 0f)
        {
            var targetObjects = containerObjects.Except(exceptObjects).ToList();
            yield return StartCoroutine(SetAlpha(1f, duration, targetObjects));
        }

        private IEnumerator SetAlpha(float alpha, float duration,
            IList<T> targetObjects, bool destroyAfter = false) {
            // An empty target list ends at once and leaves the previous tween and targets as they
            // were.
            if (targetObjects != null && targetObjects.Count == 0) {
                yield break;
            }

            destroyAlphaTargetsAfterFading = destroyAfter;

            GoKitLite.instance.stopTween(alphaTween, false);
            // Copied so later changes to the caller's list do not change which objects the fade
            // affects.
            alphaTargets = new List<T>(targetObjects);

            // A zero duration sets alpha at once without a tween.
            if (duration == 0) {
                // Seeded from the first target so Alpha's epsilon check compares against what the
                // targets show now rather than the last stored value; if they already have the
                // requested alpha, nothing is set.
                currentAlpha = GetAlpha(alphaTargets[0]);
                Alpha = alpha;
            } else {
			
                currentAlpha = GetAlpha(alphaTargets[0]);
				
                // Tweens this component's Alpha property linearly to the requested value over the
                // duration.
                alphaTween = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "Alpha", alpha, false), duration)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();

                // Waits one frame at a time until the tween ends or is stopped.
                while (GoKitLite.instance.isTweenActive(alphaTween)) {
                    yield return null;
                }
            }

            if (destroyAlphaTargetsAfterFading) {
                // Walks backwards because RemoveAt shifts later entries down.
                for (var i = containerObjects.Count - 1; i >= 0; --i) {
                    var containerObject = containerObjects[i];
                    if (alphaTargets.Contains(containerObject)) {
                        Destroy(containerObject.gameObject);
                        containerObjects.RemoveAt(i);
                    }
                }
            }
        }

        protected void RemoveObjectAt(int index) {
            Destroy(containerObjects[index].gameObject);
            containerObjects.RemoveAt(index);
        }

        protected bool RemoveObject(T containerObject) {
            var index = containerObjects.IndexOf(containerObject);
            if (index >= 0) {
                RemoveObjectAt(index);
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Null is ignored; added objects are reparented under this container.
        /// </summary>
        protected void AddObject(T containerObject) {
            if (containerObject != null) {
                containerObject.transform.parent = transform;
                containerObjects.Add(containerObject);
            }
        }
    }
}
