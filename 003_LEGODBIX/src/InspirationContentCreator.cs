/*
 * A ContentCreator whose Launch, SubmitData and Close overrides do nothing when called.
 */
using I2.Loc;
using LEGO.ModelSDK;
using LEGO.DBIX.EditMode;
using LEGO.DBIX.UI;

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
