namespace LEGO.ModelSDK.Model
{
    /// <summary>
    /// Material numbers of the colours that SceneBrick draws with a fixed shader: the foil
    /// colours with clear glass and the metallic ones with the multi shader.
    /// </summary>
    public enum ColorID
    {
        LEGO_Blue_FoilBlue = 10001,
        LEGO_BrightGreen_FoilGreen = 10002,
        LEGO_Gold_FoilGold = 10003,
        LEGO_DkBrown_FoilCopper = 10004,
        LEGO_Silver_Metallic = 10005,
        LEGO_LtGold_Metallic = 10006,
        LEGO_Medium_Nougat_Metallic = 10007
    }
}
