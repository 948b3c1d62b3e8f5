// Stand-in for the Office host programs: Application.LanguageSettings (reached through dynamic: LanguageId[MsoAppLanguageID.x]).
namespace OfficeStandIn
{
    /// <summary>
    /// The argument is ignored. Office answers for the setting asked.
    /// </summary>
    public class LanguageSettings : ComObject
    {
        /// <summary>Every language id of the stand-in is English (United States), 1033.</summary>
        public Indexed<int> LanguageId { get; } = new Indexed<int>(a => 1033);
    }
}
