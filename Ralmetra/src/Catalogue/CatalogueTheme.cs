/*
 * Light or dark look for the catalogue; Light is the default value 0.
 */
namespace Ralmetra.Catalogue;

public enum CatalogueTheme
{
    Light,
    Dark
}
