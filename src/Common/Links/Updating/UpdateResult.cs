namespace IxreLio.Common.Links.Updating
{
    /// <summary>
    /// Counts of updated objects of one kind (a row of the update summary)
    /// </summary>
    internal class UpdateResult
    {
        public string Name { get; private set; }
        public int Success { get; private set; }
        public int Failure { get; private set; }
        /// <summary>
        /// Derived, so Total always equals Success + Failure.
        /// </summary>
        public int Total => Success + Failure;

        internal UpdateResult(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Clear resets both counts and keeps Name.
        /// </summary>
        internal void Clear()
        {
            Success = 0;
            Failure = 0;
        }

        /// <summary>
        /// Call once per object; each call counts exactly one success or failure.
        /// </summary>
        internal void Increment(bool success)
        {
            if (success)
            {
                Success++;
            }
            else
            {
                Failure++;
            }
        }
    }
}
