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
        if( value.ToLower().StartsWith("https://lego.com") )
        {
            id = value;
            return true;
        }

        return false;
    }
}
