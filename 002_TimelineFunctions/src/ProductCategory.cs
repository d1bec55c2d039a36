/// <summary>
/// The integer values index UIShop.categoryGrids.
/// </summary>
public enum ProductCategory
{
    Character,
    Weapon,
}
