/*
 * Contracts for the adventure map: save and load callbacks, objects that block paths, and nodes
 * revealed after random spawning. Also holds the kinds of path, node and map object.
 */
namespace QuateVia.adventuremap {
    public interface IAdventureMapCallback {
        void OnMapSaved();
        void OnMapLoaded();
    }

    public interface IPathBlockingObject {
        void UnblockPath();
        bool BlocksPathUntilActivated();
    }

    public interface IRandomNodeSpawnable {
        bool IsVisibleAfterSpawning();
        void OnSpawnedNodeReveal();
    }

    public enum MapPathType : byte {
        LevelPath, EmptyPath, InvisiblePath
    }

    public enum NodeType {
        /// <summary>
        /// DummyNode is -1 and EmptyNode is 0, so the rest count up from RandomNode at 1 to
        /// JukeboxNode at 10.
        /// </summary>
        DummyNode = -1,
        EmptyNode = 0,
        RandomNode,
        LevelNode,
        PortalNode,
        ShopNode,
        StickerBookNode,
        TreasureNode,
        FluffNode,
        PetSurpriseNode,
        Collectible,
        JukeboxNode
    }
}

namespace QuateVia.adventuremap.serialization {
    public enum MapObjectType : byte {
        /// <summary>
        /// 255 and 0 are the two end values of a byte; the other members are set explicitly.
        /// </summary>
        DeletedInEditor = 255,
        Deleted = 0,
        Identifiable = 1,
        Saveable = 2,
        Dynamic = 3
    }
}
