// Stand-in for Unity's LayerMask, written for this project.
using System;

namespace UnityEngine
{
    /// <summary>A bit mask of layers, with the project's fixed table of layer names.</summary>
    [Serializable]
    public struct LayerMask
    {
        /// <summary>Layer names by number: Unity's built-in layers, then the layers the game asks for by name.</summary>
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
            s_Names[6] = "Terrain";
            s_Names[7] = "Player";
            s_Names[8] = "3D";
        }

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>The layer's number, or -1 for a name not in the table.</summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(s_Names, layerName); }
    }
}
