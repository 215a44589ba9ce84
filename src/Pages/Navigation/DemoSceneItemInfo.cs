/*
 * Holds one demo scene entry as deserialized from the API and bound to an item page.
 */
namespace RMLauncher.Pages.Navigation;

public class DemoSceneItemInfo
{
    public string? Image { get; set; }
    public string? Download { get; set; }
    public string? UniqueName { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Keyword { get; set; }
}
