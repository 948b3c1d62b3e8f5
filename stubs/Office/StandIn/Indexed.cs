// Stand-in for the Office host programs: a COM indexed property (e.g. Excel Range.Address[...], LanguageSettings.LanguageId[...]) as C# sees it.
using System;

namespace OfficeStandIn
{
    public class Indexed<T>
    {
        private readonly Func<object[], T> _get;
        public Indexed(Func<object[], T> get) { _get = get; }
        public T this[params object[] args] => _get(args);
    }
}
