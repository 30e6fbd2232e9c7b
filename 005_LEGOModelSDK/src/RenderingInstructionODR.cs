namespace LEGO.ModelSDK
{
}
