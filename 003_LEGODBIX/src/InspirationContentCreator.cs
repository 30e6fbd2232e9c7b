using LEGO.DBIX.Tags;
using I2.Loc;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Export;
using LEGO.ModelSDK.Finish;
using LEGO.ModelSDK.AR;
using LEGO.ModelSDK.Parsing;
using LEGO.ModelSDK.Parsing.DocumentModel;
using LEGO.ModelSDK.Parsing.Default;
using LEGO.ModelSDK.Finish.Default;
using LEGO.ModelSDK.StepMovie;
using LEGO.ModelSDK.StepMovie.Default;
using LEGO.ModelSDK.Export.Default;
using LEGO.ModelSDK.Macro;
using LEGO.DBIX.EditMode.UI;
using LEGO.DBIX.EditMode;
using LEGO.DBIX.UI;
using LEGO.DBIX.EditMode.UI.Default.Tools;
using LEGO.DBIX.EditMode.Default;
using LEGO.DBIX.Integration;
using LEGO.DBIX.EditMode.Default.EditCommands;
using LEGO.DBIX.Data;
using LEGO.DBIX.EditMode.UI.OverClock;
using LEGO.DBIX.Default;
using LEGO.DBIX.SnapshotCreation.Default;
using LEGO.DBIX.AR;
using LEGO.DBIX.SaveSystemSDK;
using LEGO.DBIX.EditMode.UI.Undo;
using LEGO.DBIX.Network;
using LEGO.DBIX.EditMode.UI.Camera;
using LEGO.DBIX.SaveSystemSDK.Serialization.NewtonsoftJson;
using LEGO.DBIX.EditMode.Default.ModelController;
using LEGO.DBIX.TagBehaviours;
using LEGO.DBIX.EditMode.Default.Vibration;
using LEGO.DBIX.EditMode.UI.BuildUp.Default;
using LEGO.DBIX.Utils;
using CustomObjectImport;
using LEGO.DBIX.SnapshotCreation;
using LEGO.DBIX.SharingCreation;
using SimpleJson = SaveSystemSDKSimpleJson.SimpleJson;

/// <summary>
/// All three overrides are empty, so launching, submitting or closing this creator does nothing.
/// </summary>
public class InspirationContentCreator : ContentCreator
{
    public override void Launch()
    {

    }

    public override void SubmitData()
	{

    }

    public override void Close()
	{

	}
}
