/*
 * A placeholder node that logs a line when activated. If destroyAfterActivation is set, it then
 * erases its own record from the parent map by ID and destroys its GameObject. It saves and loads
 * no bytes.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class DummyNode : MapNodeState
    {
        [Header("Dummy node (should not be used)")]
        public bool destroyAfterActivation = true;

        public override NodeType Type => NodeType.DummyNode;

        public override void OnActivate()
        {
            base.OnActivate();

            print("DUMMY NODE ACTIVATED!");
            
            if (destroyAfterActivation)
            {
                // The map entry is deleted by mapObjectID before the GameObject is destroyed, so
                // both the map's record and the scene object go away in the same activation.
                var saveableMapObject = GetComponent<SaveableMapObject>();
                saveableMapObject.ParentMap.DeleteMapObject(saveableMapObject.mapObjectID);
                Destroy(gameObject);
            }
        }
        
        public override byte[] SerializeBytes()
        {
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
        }
    }
}
