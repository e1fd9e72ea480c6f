using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>
    /// An element whose resource dictionary a template's own resource look-up searches (the row
    /// code in TestResultsNarrow.ResultItemTemplate.cs); Xamarin.Forms keeps its interface of that name to itself.
    /// </summary>
    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }

        ResourceDictionary Resources { get; set; }
    }
}
