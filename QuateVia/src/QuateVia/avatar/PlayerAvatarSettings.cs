/*
 * Holds one player's avatar look (gender, color prefab IDs, a packed skin color, head, ear and
 * brow models, and equipped item IDs) in a single protobuf object that every property reads and
 * writes directly. Setters report each edit through Changed: gender uses Normal importance and the
 * others use DoesNotTriggerSaveToServer. Gender and color edits also raise the listener events.
 * Serialize turns the proto into bytes, SaveToDisk writes or deletes the per-player file, and
 * LoadFromFile reads the file back through Deserialize. File access shares one static lock, while
 * edits to the proto lock on the proto object itself.
 */
using System;
using System.Collections.Generic;
using System.IO;

using static QuateVia.Ekapeli;

using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.Player;
using QuateVia.player;

using UnityEngine;

namespace QuateVia.avatar
{
    [Serializable]
    public class PlayerAvatarSettings : ChangeablePlayerData, IAvatarCustomization
    {
        #region Constants

        public const short VERSION = 2;
        public const string FILE_NAME = "avatarsettings.proto";

        /// <summary>
        /// This lock is static, so every instance and every player's file shares it. The read in
        /// LoadFromFile and the write or delete in SaveToDisk therefore never run at the same time
        /// within this process.
        /// </summary>
        private static System.Object avatarFileLock = new System.Object();

        #endregion // Constants

        /// <summary>
        /// This is the single backing store for every property. Deserialize replaces the reference,
        /// and Serialize, EquipItem, UnEquipItem and the PlayerID setter lock on whichever object
        /// it holds at that moment.
        /// </summary>
        private ProtoAvatarSettings protoData = new ProtoAvatarSettings();

        public PlayerAvatarSettings()
        {
        }

        /// <summary>
        /// Gender is kept as a byte, so only enum values from 0 to 255 round-trip unchanged.
        /// </summary>
        public PlayerAvatarSettings( long playerID, Gender gender = Gender.boy )
        {
            this.protoData.playerID = playerID;
            this.protoData.gender = (byte) gender;
        }

        public override long PlayerID
        {
            get { return this.protoData.playerID; }
            // Writes only when the value differs and, unlike the other setters, calls neither
            // Changed nor any listener.
            set
            {
                if ( value != this.protoData.playerID )
                {
                    lock ( this.protoData )
                    {
                        this.protoData.playerID = value;
                    }
                }
            }
        }

        public Gender Gender
        {
            get { return (Gender) this.protoData.gender; }
            // Compares the byte form with the stored byte, so setting the same gender again raises
            // no Changed call and no genderChangedListener event.
            set
            {
                byte intVal = (byte) value;
                if ( intVal != this.protoData.gender )
                {
                    this.protoData.gender = intVal;
                    Changed( DataChangeImportance.Normal );
                    CallOnGenderChange();
                }
            }
        }

        public int HairColorPrefabID
        {
            get { return this.protoData.hairColorPrefabID; }
            // Always calls Changed, even when the ID is the same, and raises no color event;
            // assigning through HairColorUnlock also notifies colorChangedListener.
            set
            {
                this.protoData.hairColorPrefabID = value;
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
            }
        }

        /// <summary>
        /// Looks the color up from the stored ID, passing the first DEFAULT_HAIR_COLOR_IDS entry as
        /// the default ID.
        /// </summary>
        public Color HairColor => AvatarColors.GetColor( this.HairColorPrefabID, AvatarColors.DEFAULT_HAIR_COLOR_IDS[0] );

        public ColorUnlock HairColorUnlock
        {
            get => AvatarColors.GetColorUnlock( this.HairColorPrefabID, AvatarColors.DEFAULT_HAIR_COLOR_IDS[0] );
            set
            {
                // The ID is stored first so that listeners called from CallOnColorChange already
                // read the new color.
                this.HairColorPrefabID = value.prefabID;
                CallOnColorChange();
            }
        }

        public Color SkinColor
        {
            // The proto field is a signed int holding the ARGB bits, and the uint casts only
            // reinterpret them. For example, ARGB 4294967295 is stored as -1 and read back as
            // 4294967295.
            get => ( (uint) this.protoData.skinColor ).ARGBUIntToColor();
            set
            {
                this.protoData.skinColor = (int) value.ColorToARGBUInt();
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
                CallOnColorChange();
            }
        }

        /// <summary>
        /// This is a prefab ID, stored apart from the packed SkinColor value; both setters raise
        /// the color event.
        /// </summary>
        public int NewSkinColorPrefabID
        {
            get { return this.protoData.newAvatarSkinColorPrefabID; }
            set
            {
                this.protoData.newAvatarSkinColorPrefabID = value;
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
                CallOnColorChange();
            }
        }

        public int EyeColorPrefabID
        {
            get { return this.protoData.eyeColorPrefabID; }
            set
            {
                this.protoData.eyeColorPrefabID = value;
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
            }
        }

        public Color EyeColor => AvatarColors.GetColor( this.EyeColorPrefabID, AvatarColors.DEFAULT_EYE_COLOR_ID );

        public int ClothesColorPrefabID
        {
            get { return this.protoData.clothesColorPrefabID; }
            set
            {
                this.protoData.clothesColorPrefabID = value;
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
            }
        }

        public Color ClothesColor => AvatarColors.GetColor( this.ClothesColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0] );

        public ColorUnlock ClothesColorUnlock
        {
            get => AvatarColors.GetColorUnlock( this.ClothesColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0] );
            set
            {
                this.ClothesColorPrefabID = value.prefabID;
                CallOnColorChange();
            }
        }

        public int PantsColorPrefabID
        {
            get { return this.protoData.pantsColorPrefabID; }
            set
            {
                this.protoData.pantsColorPrefabID = value;
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
            }
        }

        public Color PantsColor => AvatarColors.GetColor( this.PantsColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0] );

        public ColorUnlock PantsColorUnlock
        {
            get => AvatarColors.GetColorUnlock( this.PantsColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0] );
            set
            {
                this.PantsColorPrefabID = value.prefabID;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Returns the proto's own list rather than a copy, so callers see later equip changes. The
        /// list can be null, which EquipItem, UnEquipItem and IsEquipped all check for.
        /// </summary>
        public List<int> GetEquippedItems()
        {
            return this.protoData.equippedItems;
        }

        public HeadModel HeadModel
        {
            // Head, ear and brow models are each stored as one byte and cast back to their enum on
            // read.
            get => (HeadModel) this.protoData.newAvatarHeadModel;
            set
            {
                this.protoData.newAvatarHeadModel = (byte) value;
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
            }
        }

        public EarModel EarsModel
        {
            get => (EarModel) this.protoData.newAvatarEarModel;
            set
            {
                this.protoData.newAvatarEarModel = (byte) value;
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
            }
        }

        public EyeBrowModel EyeBrowsModel
        {
            get => (EyeBrowModel) this.protoData.newAvatarBrowModel;
            set
            {
                this.protoData.newAvatarBrowModel = (byte) value;
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
            }
        }

        public override string ToString()
        {
            return $"[PlayerAvatarSettings: " +
                $"PlayerID={this.PlayerID}, " +
                $"Gender={this.Gender}, " +
                $"HairColorPrefabID={this.HairColorPrefabID}, " +
                $"SkinColor={this.SkinColor}, " +
                $"ClothesColorPrefabID={this.ClothesColorPrefabID}, " +
                $"PantsColorPrefabID={this.PantsColorPrefabID}, " +
                $"EquippedItems={this.GetEquippedItems().ListToString( "," )}, " +
                $"EyeColorPrefabID={this.EyeColorPrefabID}, " +
                $"Head={this.HeadModel}, " +
                $"Ears={this.EarsModel}, " +
                $"Brows={this.EyeBrowsModel}" +
                "]";
        }

        #region IO

        /// <summary>
        /// Player ID 0 never touches disk and gets fresh settings with the default boy gender; any
        /// other ID resolves its file via GetFile.
        /// </summary>
        public static PlayerAvatarSettings LoadFromFile( long playerID )
        {
            if ( playerID == 0 )
            {
                // Turists have no way of saving game files, so we return "default" settings here.
                return new PlayerAvatarSettings( playerID );
            }

            FileInfo file = GetFile( playerID );
            return LoadFromFile( file );
        }

        /// <summary>
        /// Returns null when the file is missing, empty, or fails to read or parse, logging the
        /// exception in the last two cases. Only the byte read is inside the file lock; parsing
        /// happens after the lock is released, and a parse error lands in the same catch.
        /// </summary>
        public static PlayerAvatarSettings LoadFromFile( FileInfo file )
        {
            if ( file.Exists && file.Length > 0 )
            {
                try
                {
                    byte[] bytes = null;
                    lock ( avatarFileLock )
                    {
                        bytes = FileOperations.ReadBinaryFileBytesAuto( file );
                    }

                    var avatarData = new PlayerAvatarSettings();
                    avatarData.Deserialize( bytes );
                    return avatarData;
                }
                catch ( Exception e )
                {
                    Debug.LogException( e );
                }
            }
            return null;
        }

        #endregion // IO

        /// <summary>
        /// Null or empty bytes delete the player's existing file instead of writing an empty one.
        /// </summary>
        public override void SaveToDisk( byte[] bytes )
        {
            try
            {
                var file = GetFile( this.protoData.playerID );
                lock ( avatarFileLock )
                {
                    if ( bytes == null || bytes.Length <= 0 )
                    {
                        if ( file.Exists )
                        {
                            file.Delete();
                            file.Refresh();
                        }
                    }
                    else
                    {
                        FileOperations.WriteBinaryFileAuto( bytes, file, FileOperations.DefaultFileFlags );
                    }
                }
            }
            catch ( DiskFullException e )
            {
                // A DiskFullException already marked handled only logs a warning; otherwise the
                // exception is logged and the instance's disk space warning is shown.
                if ( e.handled )
                {
                    Debug.LogWarning( "Disk full - failed to save player avatar settings" );
                }
                else
                {
                    Debug.LogException( e );
                    EkapeliInstance.DiskSpaceWarning();
                }
            }
            catch ( Exception e )
            {
                // Any other failure is logged and not rethrown, so the caller gets no sign that
                // the save failed.
                Debug.LogException( e );
            }
        }

        #region ISaveDataSerializer

        /// <summary>
        /// Null or empty bytes leave the current proto in place. A parse that yields null resets
        /// the proto to an empty one, so the properties never dereference null on this path.
        /// </summary>
        public void Deserialize( byte[] bytes )
        {
            if ( bytes != null && bytes.Length > 0 )
            {
                this.protoData = bytes.DeserializeProtoObject<ProtoAvatarSettings>();
            }

            if ( this.protoData == null )
            {
                this.protoData = new ProtoAvatarSettings();
            }
        }

        /// <summary>
        /// Locks the same proto object as the equip methods and the PlayerID setter, so
        /// serialization does not interleave with those locked edits.
        /// </summary>
        public override byte[] Serialize()
        {
            lock ( this.protoData )
            {
                return this.protoData.SerializeProtoObject();
            }
        }

        #endregion // ISaveDataSerializer

        /// <summary>
        /// With no list it returns without calling Changed; otherwise Changed is called even if the
        /// item was not equipped.
        /// </summary>
        internal void UnEquipItem( int itemID )
        {
            if ( this.protoData.equippedItems == null )
                return;

            lock ( this.protoData )
            {
                this.protoData.equippedItems.Remove( itemID );
            }
            Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
        }

        /// <summary>
        /// Creates the list on first use and adds each ID at most once, so equipping an item that
        /// is already equipped neither duplicates it nor calls Changed.
        /// </summary>
        internal void EquipItem( int itemID )
        {
            if ( this.protoData.equippedItems == null )
                this.protoData.equippedItems = new List<int>();

            if ( !this.protoData.equippedItems.Contains( itemID ) )
            {
                lock ( this.protoData )
                {
                    this.protoData.equippedItems.Add( itemID );
                }
                Changed( DataChangeImportance.DoesNotTriggerSaveToServer );
            }
        }

        internal bool IsEquipped( int itemID )
        {
            return this.protoData.equippedItems != null
                && this.protoData.equippedItems.Contains( itemID );
        }

        #region Static done here

        public static FileInfo GetFile( long playerID )
        {
            return DataStorage.Instance.GetPlayerGameFile(
                playerID, FILE_NAME );
        }

        #endregion // Static done here

        #region IGraphoSerializable

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.AvatarSettings;
        }

        #endregion // IGraphoSerializable

        #region Events

        public event BaseAvatar.AvatarChangedListener genderChangedListener;

        /// <summary>
        /// Listeners receive true, and nothing fires when none is attached.
        /// </summary>
        protected void CallOnGenderChange()
        {
            if( this.genderChangedListener != null )
                this.genderChangedListener( true );
        }

        /// <summary>
        /// Fired by the SkinColor and NewSkinColorPrefabID setters and by the three ColorUnlock
        /// setters, but not by the raw prefab ID setters.
        /// </summary>
        public event BaseAvatar.AvatarChangedListener colorChangedListener;

        protected void CallOnColorChange()
        {
            if( this.colorChangedListener != null )
                this.colorChangedListener( true );
        }

        #endregion // Events
    }
}
