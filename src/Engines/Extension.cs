/*
 * Extends JsonSerializerOptions with one call that turns on case-insensitive property matching,
 * field serialization and indented output.
 */
using System.Text.Json;

namespace Lornezo.Engines
{
    public static partial class Extension
    {
        public static JsonSerializerOptions AppJsonOptions(this JsonSerializerOptions Options)
        {
            Options.PropertyNameCaseInsensitive = true;
            Options.IncludeFields = true;
            Options.WriteIndented = true;
            return Options;
        }
    }
}
