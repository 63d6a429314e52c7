/*
 * Flag helpers for BackgroundScene that test a combined value or expand it into its declared
 * members.
 */
using System;
using System.Collections.Generic;

namespace QuateVia.ingame
{
    public static class BGScenesExtensions
    {
        public static bool HasFlag( this BackgroundScene scenes, BackgroundScene sceneToCheck )
        {
            // True when any bit is shared, not all of them, so a multi-flag sceneToCheck passes if
            // one of its flags is set.
            return ( scenes & sceneToCheck ) != 0;
        }

        public static List<BackgroundScene> GetFlaggedScenes( this BackgroundScene scenes )
        {
            var flaggedScenes = new List<BackgroundScene>();

            var enumValues = Enum.GetValues( typeof( BackgroundScene ) ) as BackgroundScene[];
            foreach ( var enumValue in enumValues )
            {
                if ( enumValue == BackgroundScene.None )
                    continue;

                // Called in static form, so this any-bit test is used rather than Enum.HasFlag.
                if ( HasFlag( scenes, enumValue ) )
                {
                    flaggedScenes.Add( enumValue );
                }
            }

            return flaggedScenes;
        }
    }
}
