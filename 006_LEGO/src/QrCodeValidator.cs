using System;
using UnityEngine;

/// <summary>
/// QRCodeValidatorService
/// Validates if a QR Code is a LEGO QR Code
/// </summary>
public class QrCodeValidator : ICodeValidator
{
    public bool Validate(string value, ref string id)
    {
        Uri uri;
        // The prefix alone admits longer host names. The exact host comparison rejects them, and
        // id is set only on success.
        if( value.ToLower().StartsWith("https://lego.com")
            && Uri.TryCreate(value, UriKind.Absolute, out uri)
            && string.Equals(uri.Host, "lego.com", StringComparison.OrdinalIgnoreCase) )
        {
            id = value;
            return true;
        }

        return false;
    }
}
