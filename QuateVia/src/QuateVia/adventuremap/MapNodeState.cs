/*
 * Abstract base for node behaviours. Subclasses supply the node type and byte serialization,
 * activation fires the inspector-set onActivate event, and level creation is not postponed unless
 * a subclass overrides it.
 */
using UnityEngine;
using QuateVia.adventuremap.serialization;
using UnityEngine.Events;

namespace QuateVia.adventuremap
{
    public abstract class MapNodeState : SaveableScript
    {
        public UnityEvent onActivate;

        public abstract NodeType Type { get; }

        public abstract override byte[] SerializeBytes();

        public abstract override void DeserializeBytes(byte[] bytes);

        public virtual void OnActivate()
        {
            if (onActivate != null)
            {
                onActivate.Invoke();
            }
        }

        public virtual bool PostponeLevelCreation()
        {
            return false;
        }
    }
}
