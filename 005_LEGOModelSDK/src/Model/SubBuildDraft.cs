/*
 * Builds a model draft for one sub-build by making or reusing a brick draft for each brick and
 * mapping the brick to it. BrickStore is the shared lookup keyed by resource tag, so bricks with
 * the same tag get the same draft; it is cleared once all bricks are mapped. The constructor marks
 * the draft Partial and fills the data entities immediately.
 */
using LEGO.ModelSDK.Providers;
using LEGO.ModelSDK.Storage;
using System;
using System.Linq;
using DBI = LEGO.DBILib;

namespace LEGO.ModelSDK.Model
{
    public class SubBuildDraft : ModelDraft
    {
        public DBI.SubBuild DbiSubBuild { get; private set; }

        public SubBuildDraft(AssetProvider provider, DBI.SubBuild subBuild)
            : base(provider, true)
        {
            DbiSubBuild = subBuild;
            EntityStatus = EntityStatus.Partial;

            PopulateDataEntities();
        }

        protected override void PopulateDataEntities()
        {
            // A null sub-build leaves BricksMap and dataEntities untouched.
            if (DbiSubBuild == null)
                return;

            foreach (var brick in DbiSubBuild.GetBricks())
            {
                var resourceTag = brick.ResourceTag();

                BrickDraft draft;
                if (!BrickStore.GetBrickDraft(resourceTag, out draft))
                {
                    if (brick.IsStickerBrick())
                    {
                        // Without both SKU and VX IDs a sticker brick gets no draft and is left
                        // out of BricksMap.
                        if (!string.IsNullOrEmpty(_skuId) && !string.IsNullOrEmpty(_vxId))
                        {
                            var stickerSheetId = brick.GetStickerSheet().Id.ToString();
                            // The sheet key joins SKU ID, VX ID and sheet ID with underscores,
                            // e.g. "A", "B" and 5 give "A_B_5", and is paired with the sheet's
                            // revision.
                            var stickerSheetIdRev = new Tuple<string, string>(_skuId + "_" + _vxId + "_" + stickerSheetId, brick.GetStickerSheet().Revision);
                            draft = new StickerDraft(assetProvider, stickerSheetIdRev, brick);
                        }
                    }
                    else
                    {
                        draft = new BrickDraft(assetProvider, brick);
                    }

                    if (draft != null)
                        BrickStore.AddBrickDraft(resourceTag, draft);

                }
                if (draft != null)
                    BricksMap[brick] = draft;
            }
            //Bricks created, brick store isn't necessary anymore so clear it
            BrickStore.ClearStore();
            // Several bricks can share one draft, so duplicates are removed before the drafts
            // become the data entities.
            dataEntities = BricksMap.Values.Distinct().ToArray();
        }
    }
}
