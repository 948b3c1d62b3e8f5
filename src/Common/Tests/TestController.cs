/*
 * Runs a fixed list of calculation requests through the CalculationController constructor, each a
 * command name with an argument array. The message of any exception is printed to the console.
 */
using System;
using System.Collections.Generic;

using IxreLio.Common.Api.Calculation;

namespace IxreLio.Common.Tests
{
    internal static class TestController
    {

        /// <summary>
        /// The cases mix three command names with argument lists of varying length and type, for
        /// example the same pair of values passed once with an int and once with a string.
        /// </summary>
        private static List<Tuple<string, object[]>> CalculationTest = new List<Tuple<string, object[]>>()
        {
            Tuple.Create("sector_region_series", new object[]{ "NL", "2024-02-01", "BLA", 1, "d" }),
            Tuple.Create("unknown_command", new object[]{ }),
            Tuple.Create("unknown_command", new object[]{ 1 }),
            Tuple.Create("unknown_command", new object[]{ 1, 2 }),
            Tuple.Create("unknown_command", new object[]{ 1, 2, 3 }),
            Tuple.Create("unknown_command", new object[]{ 1, 2, 3, 4 }),
            Tuple.Create("damo_cd", new object[]{ }),
            Tuple.Create("damo_cd", new object[]{ "NL" }),
            Tuple.Create("damo_cd", new object[]{ "BLA", "2024-02-01" }),
            Tuple.Create("damo_cd", new object[]{ "DE", 2000 }),
            Tuple.Create("damo_cd", new object[]{ "DE", "2000" }),
            Tuple.Create("damo_cd", new object[]{ "NL", "2024-02-01" }),
        };

        internal static void RunTests()
        {
            foreach ( var entry in CalculationTest )
            {
                try
                {
                    // The constructed object is discarded; only whether the constructor throws
                    // matters here.
                    _ = new CalculationController( entry.Item1, entry.Item2 );
                }
                catch ( Exception e )
                {
                    Console.WriteLine( e.Message );
                }
            }
        }
    }
}
