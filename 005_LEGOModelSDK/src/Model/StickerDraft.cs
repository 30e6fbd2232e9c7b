/*
 * Describes a sticker brick whose geometry and decoration come from a sticker sheet bundle. The
 * sheet is given directly or, when only its ID and revision tuple are known, resolved through
 * AssetCache in PopulateBaseEntities. ReadRecipe takes the sticker number from the decoration
 * name, and PopulateDataEntities pulls the die-cut geometry, deformed geometry and decoration out
 * of the sheet, so both need the sheet to be set first. Progress follows the sheet's own progress.
 */
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using System;
using System.Linq;
using UnityEngine;

namespace LEGO.ModelSDK.Model
{
    public class StickerDraft : BrickDraft
    {
        public string StickerNumber { get; private set; }
        public static IContentChecker ContentChecker;

        private Tuple<string, string> _stickerSheetId;
        private StickerSheetAsset _stickerSheet;

        #region BrickDraftImpl

        public StickerDraft(AssetProvider provider, StickerSheetAsset stickerSheet, LEGO.DBILib.Brick brick)
           : base(provider, brick)
        {
            _stickerSheet = stickerSheet;
        }

        public StickerDraft(AssetProvider provider, Tuple<string, string> stickerSheetId, LEGO.DBILib.Brick brick)
           : base(provider, brick)
        {
            _stickerSheetId = stickerSheetId;
        }

        /// <summary>
        /// Relies on _stickerSheet being set, by the first constructor or by PopulateBaseEntities.
        /// </summary>
        public string GetStickerSheetId()
        {
            return _stickerSheet.Args.ID;
        }

        protected override void PopulateBaseEntities()
        {
            if (_stickerSheet == null)
            {
                // Takes the first entry because exactly one description is passed; the cache
                // returns an existing sheet or creates and stores one.
                _stickerSheet = AssetCache.GetAddBundleAssets<StickerSheetAsset>(assetProvider, _stickerSheetId)[0] as StickerSheetAsset;
            }
            baseEntities = new Entity[] { _stickerSheet };
        }

        protected override void ReadRecipe()
        {
            // The sticker number is the second underscore-separated part of the decoration name,
            // e.g. "Sheet_12_a" gives "12"; a name without an underscore throws
            // IndexOutOfRangeException.
            StickerNumber = Brick.GetStickerDecorationDescription().Name.Split('_')[1];
        }

        public bool GetLocalRotation(string sheetId, string stickerNr, ref float outAngle)
        {
            if (_stickerSheet.StickerRotations == null || _stickerSheet.StickerRotations.Count <= 0)
            {
                return false;
            }

            // outAngle is only written when both the sheet ID and the sticker number are found.
            if (_stickerSheet.StickerRotations.ContainsKey(sheetId) && _stickerSheet.StickerRotations[sheetId].ContainsKey(stickerNr))
            {
                outAngle = _stickerSheet.StickerRotations[sheetId][stickerNr];
            }

            return true;
        }

        protected override void PopulateDataEntities()
        {
            // The three slots are fixed: die-cut geometry, deformed geometry, decoration.
            dataEntities = new Entity[3];
            // The die-cut geometry is keyed by the design ID of the brick's first part, the
            // deformed geometry by the brick's persistent ID.
            string dieCutId = Brick.Parts.First().Design.Id.ToString();
            var diecutGeom = _stickerSheet.GetStickerGeometry(dieCutId);
            var deformedGeom = _stickerSheet.GetStickerGeometry(Brick.PersistentId);
            var stickerDecoKey = Brick.GetStickerDecorationDescription().Name;
            var stickerDeco = _stickerSheet.GetStickerDeco(stickerDecoKey);

            // Missing pieces are recorded and shown, but the entities are still built with
            // whatever was returned.
            if (diecutGeom == null)
            {
                var msg = $"Diecut '{dieCutId}' of sticker ID '{StickerNumber}' missing in sticker sheet '{_stickerSheet.Args.ID}'";
                ContentChecker?.RecordError(ContentErrorType.Inconsistency, msg);
                LEGOLogger.LogPopupAndWarningMessage(msg);
            }

            if (deformedGeom == null)
            {
                var msg = $"Deformed sticker '{Brick.PersistentId}' of sticker ID '{StickerNumber}' missing in sticker sheet '{_stickerSheet.Args.ID}'";
                ContentChecker?.RecordError(ContentErrorType.Inconsistency, msg);
                LEGOLogger.LogPopupAndWarningMessage(msg);
            }

            if (stickerDeco == null)
            {
                var msg = $"Sticker Deco '{stickerDecoKey}' of sticker ID '{StickerNumber}' missing in sticker sheet '{_stickerSheet.Args.ID}'";
                ContentChecker?.RecordError(ContentErrorType.Inconsistency, msg);
                LEGOLogger.LogPopupAndWarningMessage(msg);
            }

            dataEntities[0] = new BrickGeometryAsset(diecutGeom);
            dataEntities[1] = new BrickGeometryAsset(deformedGeom);
            dataEntities[2] = new DecorationAsset(stickerDeco);
        }

        public override float Progress()
        {
            // With no base entities there is nothing to wait for, so progress counts as complete.
            if (baseEntities == null)
            {
                return 1.0f;
            }
            return baseEntities[0].Progress();
        }

        #endregion
    }
}
