/// <summary>
/// Checks a scanned code; on success id holds the part of the code that identifies the product.
/// </summary>
public interface ICodeValidator
{
    bool Validate(string value, ref string id);
}
