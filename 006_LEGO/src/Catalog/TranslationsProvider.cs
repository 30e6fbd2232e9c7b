/*
 * Builds per-language translation records from every LanguageItem asset loaded from Resources. It
 * keeps only items that have both an app name and a camera permission text, and takes each
 * record's language code from the asset's name.
 */
using System.Collections.Generic;
using LEGO.Core.Localization;
using UnityEngine;

namespace LEGO.Catalog
{
  public struct TranslationVO
  {
    public string language;
    public string applicationName;
    public string cameraPermissionMessage;

    public TranslationVO(string language, string applicationName, string cameraPermissionMessage)
    {
      this.language = language;
      this.applicationName = applicationName;
      this.cameraPermissionMessage = cameraPermissionMessage;
    }

    public override string ToString()
    {
      return language + " " + applicationName + " " + cameraPermissionMessage;
    }
  }

  public class TranslationsProvider
  {
    public static List<TranslationVO> GetTranslations()
    {
      LanguageItem[] items = Resources.LoadAll<LanguageItem>("");
      List<TranslationVO> translations = new List<TranslationVO>();
      foreach (LanguageItem item in items)
      {
        var appName = GetAppName(item);
        var message = GetCameraUsageDescription(item);
        // Each helper returns an empty string when its key is absent, so such items are skipped
        // and the list may hold fewer entries than assets, or none.
        if (!string.IsNullOrEmpty(appName) && !string.IsNullOrEmpty(message))
        {
          TranslationVO translation = new TranslationVO(GetLanguage(item), appName, message);
          translations.Add(translation);
        }
      }

      return translations;
    }

    private static string GetCameraUsageDescription(LanguageItem item)
    {
      if (item.texts.ContainsKey("ScanScreen/CameraPermission"))
      {
        return item.texts["ScanScreen/CameraPermission"];
      }

      return "";
    }

    private static string GetAppName(LanguageItem item)
    {
      if (item.texts.ContainsKey("App/AppName"))
      {
        return item.texts["App/AppName"];
      }

      return "";
    }

    /// <summary>
    /// Returns the text between the first and second underscore. For example, "Lang_de_DE" gives
    /// start 4 and end 7, so the result is "de". The name needs two underscores; with fewer, the
    /// Substring length is negative and it throws.
    /// </summary>
    private static string GetLanguage(LanguageItem item)
    {
      var name = item.name;
      int start = name.IndexOf("_");
      int end = name.IndexOf("_", start + 1);
      return name.Substring(start + 1, end - (start + 1));
    }
  }
}
