namespace ZaldeTro.Contracts;

/// <summary>The product's name, for text shown to people.</summary>
public static class ProductName
{
    public const string Value = "Living Room Box";
}
