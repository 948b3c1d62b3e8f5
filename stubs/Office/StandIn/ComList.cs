// Stand-in for the Office host programs: a plain Office collection over a list (1-based Count/[index]/foreach).
using System;
using System.Collections;
using System.Collections.Generic;

namespace OfficeStandIn
{
    public abstract class ComList<T> : ComObject, IEnumerable
    {
        private readonly List<T> list;
        protected ComList(List<T> list) { this.list = list; }
        public int Count => list.Count;
        public T this[object index] => list[Convert.ToInt32(index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }
}
