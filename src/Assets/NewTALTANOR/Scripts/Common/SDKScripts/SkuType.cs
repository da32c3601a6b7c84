/// <summary>
/// The product kind handed to the store, sent by its enum name.
/// </summary>
public enum SkuType
{
    Managed
}
