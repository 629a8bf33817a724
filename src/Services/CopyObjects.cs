/*
 * Copies and clones objects using System.Text.Json and reflection. The Clone methods and
 * CloneDataSource deep-copy by writing JSON and reading it back; the list forms preserve shared
 * references. CopyTo, and CopyFrom with its arguments reversed, first copies public properties
 * that share a name. It then applies the source's AdditionalData JSON object to matching
 * destination properties. Last, it merges source properties tagged with JsonPropInfoAttribute, as
 * JSON text, into destination properties named after ColumnType values, so each later step can
 * overwrite an earlier one.
 */
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Services;
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace CalbeNex.Services
{
    public static class CopyObjects
    {
        /// <summary>
        /// Deep copy by JSON round-trip with default options, so only what the serializer writes
        /// and reads survives, and a reference cycle makes serialization throw.
        /// </summary>
        public static T Clone<T>(this T item) where T : class
        {
            var json = JsonSerializer.Serialize(item);
            return JsonSerializer.Deserialize<T>(json);
        }

        public static List<T> Clone<T>(this List<T> list)
        {
            // Preserve writes $id/$ref metadata, so an item listed twice comes back as one shared
            // copy and cycles do not throw.
            var json = JsonSerializer.Serialize(list, new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.Preserve });
            var copy = JsonSerializer.Deserialize<List<T>>(json, new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.Preserve });
            return copy ?? [];
        }

        /// <summary>
        /// Clones ValueText items and turns Value and Data, which come back from JSON as
        /// JsonElement, into typed values: Value as valueType, or int when it is omitted, and Data
        /// as sourceType.
        /// </summary>
        public static List<Models.ValueText> CloneDataSource(this IEnumerable<Models.ValueText> list, Type? valueType = null, Type? sourceType = null)
        {
            valueType ??= typeof(int);
            var json = JsonSerializer.Serialize(list, new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.Preserve });
            // Reading the list as JsonElements keeps each item's raw JSON, metadata included, and
            // each item is read again below with the same Preserve options.
            var elements = JsonSerializer.Deserialize<List<JsonElement>>(json, new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.Preserve });
            if (elements == null) return [];
            List<Models.ValueText> retValue = [];

            foreach (var item in elements)
            {
                var valueText = JsonSerializer.Deserialize<Models.ValueText>(item.GetRawText(), new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.Preserve });
                if (valueText != null && valueText.Value?.GetType() == typeof(JsonElement))
                {
                    // Example: a Value serialized as 5 returns as a JsonElement and, with the
                    // default valueType, is read again as the int 5.
                    valueText.Value = JsonSerializer.Deserialize(valueText.Value.GetRawText(), valueType);
                }
                if (sourceType != null && valueText.Data is not null)
                {
                    // Data is converted only when a sourceType is supplied; otherwise it stays a
                    // JsonElement. An item without Data keeps null.
                    valueText.Data = JsonSerializer.Deserialize(valueText.Data.GetRawText(), sourceType);
                }
                retValue.Add(valueText);
            }
            return retValue;
        }

        public static void CopyFrom<TDest, TSource>(this TDest dest, TSource source) where TSource : class where TDest : class
        {
            // Same copy with the arguments swapped, so dest.CopyFrom(src) does what
            // src.CopyTo(dest) does.
            CopyTo(source, dest);
        }
        public static void CopyTo<TSource, TDest>(this TSource source, TDest dest) where TSource : class where TDest : class
        {
            // A null on either side makes the call do nothing rather than fail.
            if (source == null || dest == null)
                return;

            var sourceProperties = source.GetType().GetProperties();
            var destProperties = dest.GetType().GetProperties();
            // Pairs properties by exact, case-sensitive name and ignores a property that exists on
            // only one side.
            var propertyPairs = destProperties.Join(sourceProperties,
                        p => p.Name,  // Destination properties
                        s => s.Name,  // Source properties
                        (p, s) => new { destProp = p, sourceProp = s });
            foreach (var prop in propertyPairs)
            {
                if (prop.destProp.CanWrite)
                {
                    var value = prop.sourceProp.GetValue(source);
                    // A null source value clears the destination property even if it already held
                    // data.
                    if (value == null)
                    {
                        prop.destProp.SetValue(dest, null);
                        continue;
                    }
                    // Nullable targets convert to their underlying type, so an int 5 going into a
                    // long? becomes 5L. Convert.ChangeType throws when no conversion exists.
                    var type = Nullable.GetUnderlyingType(prop.destProp.PropertyType) ?? prop.destProp.PropertyType;
                    prop.destProp.SetValue(dest, Convert.ChangeType(value, type));
                }
            }

            // Handle AdditionalData
            CopyFromAdditionalData(source, dest);
            // Handle JsonPropInfoAttribute mapping
            try
            {
                // Reuses the property arrays read above, so the merge starts from the values that
                // were just copied.
                CopyFromJsonPropColumns(source, dest, sourceProperties, destProperties);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// When the source's AdditionalData holds a JsonObject, each entry goes to the destination
        /// property with that exact name. Unknown or read-only names are skipped, and a JSON null
        /// clears the property.
        /// </summary>
        private static void CopyFromAdditionalData<TSource, TDest>(this TSource source, TDest dest) where TSource : class
        {
            if (source == null || dest == null)
                return;

            if (source.GetType().GetProperty("AdditionalData")?.GetValue(source) is not JsonObject sourceData)
                return;

            foreach (var prop in sourceData)
            {
                PropertyInfo? destProp = dest.GetType().GetProperty(prop.Key);
                if (destProp == null || !destProp.CanWrite)
                    continue;

                if (prop.Value == null)
                {
                    destProp.SetValue(dest, null);
                    continue;
                }

                JsonNode? value = prop.Value;
                Type type = Nullable.GetUnderlyingType(destProp.PropertyType) ?? destProp.PropertyType;

                // The first test is made on the PropertyInfo object, so the branch turns on
                // whether the property type's full name starts with "System.". Classes, structs
                // and enums outside that namespace are deserialized from the node.
                if (destProp.GetType().IsClass && !destProp.PropertyType.FullName.StartsWith("System."))
                {
                    destProp.SetValue(dest, JsonSerializer.Deserialize(value, destProp.PropertyType));
                    continue;
                }
                else if (typeof(IEnumerable).IsAssignableFrom(destProp.PropertyType) && destProp.PropertyType != typeof(string))
                {
                    destProp.SetValue(dest, JsonSerializer.Deserialize(value, destProp.PropertyType));
                    continue;
                }
                else
                {
                    // Scalars pass through text: a node 42 gives "42", which becomes int 42 for an
                    // int? property, and a string node gives its text without quotes.
                    destProp.SetValue(dest, Convert.ChangeType(value.AsValue().ToString(), type));
                }
            }
        }
        public static void CopyFromJsonPropColumns<TSource, TDest>(this TSource source, TDest dest) where TSource : class where TDest : class
        {
            if (source == null || dest == null)
                return;

            var sourceProperties = source.GetType().GetProperties();
            var destProperties = dest.GetType().GetProperties();
            CopyFromJsonPropColumns(source, dest, sourceProperties, destProperties);
        }
        /// <summary>
        /// Groups tagged source properties by their Column. Each group is merged into the
        /// destination property named after that ColumnType value (case-insensitive), which is
        /// stored as serialized JSON text.
        /// </summary>
        private static void CopyFromJsonPropColumns<TSource, TDest>(this TSource source, TDest dest, PropertyInfo[] sourceProperties, PropertyInfo[] destProperties)
            where TSource : class
            where TDest : class
        {
            var sHasAttr = sourceProperties.ToList().Find(x => x.GetCustomAttribute<JsonPropInfoAttribute>(true) != null) != null;
            var dHasMap = destProperties.ToList().Find(x => x.Name == "OtherInfo" || x.Name == "ExtraInfo") != null;
            // Runs if either side qualifies. With no tagged source properties, matching
            // destination properties are still re-serialized, so a null one becomes "{}".
            if (!sHasAttr && !dHasMap)
                return;

            // One empty bucket per ColumnType value, so looking up any column never misses.
            Dictionary<ColumnType, JsonObject> jsonMap = new();
            foreach (ColumnType column in Enum.GetValues(typeof(ColumnType)))
            {
                jsonMap.Add(column, new JsonObject());
            }

            foreach (PropertyInfo srcProp in sourceProperties)
            {
                JsonPropInfoAttribute? attr = srcProp.GetCustomAttribute<JsonPropInfoAttribute>(true);
                if (attr == null) continue;

                dynamic? value = srcProp.GetValue(source);
                if (value == null)
                {
                    jsonMap[attr.Column].Add(srcProp.Name, null);
                    continue;
                }

                // Handle empty values for map
                if (value != null && value.ToString().Trim().Length <= 0)
                {
                    jsonMap[attr.Column].Add(srcProp.Name, "");
                    continue;
                }

                // Serializing and then parsing keeps a number as a JSON number and turns an object
                // into a nested JSON object.
                jsonMap[attr.Column].Add(srcProp.Name, JsonNode.Parse(JsonSerializer.Serialize(value)));
            }

            foreach (PropertyInfo destProp in destProperties)
            {
                // Only destination properties named after a column get a merge; buckets with no
                // such property are dropped.
                if (!Enum.TryParse(destProp.Name, true, out ColumnType column) || !jsonMap.ContainsKey(column))
                    continue;
                // Deserialize existing JSON in destination property or create new JsonObject
                JsonObject? jsonObj = JsonSerializer.Deserialize<JsonObject>(destProp.GetValue(dest)?.ToString() ?? "{}");
                // Merge the JSON content for the selected column
                foreach (var item in jsonMap[column])
                {
                    // Each node is copied, because a JsonNode already attached to the bucket
                    // cannot be added to a second parent.
                    var nodeCopy = item.Value == null ? null : JsonNode.Parse(item.Value.ToJsonString());
                    // Existing keys are replaced and new ones added: a destination holding {"a":1}
                    // merged with a tagged Notes = "x" becomes {"a":1,"Notes":"x"}.
                    if (jsonObj.ContainsKey(item.Key))
                        jsonObj[item.Key] = nodeCopy;
                    else // add if not exist in jsonObj
                        jsonObj.Add(item.Key, nodeCopy);
                }
                // Set the resulting JSON object as the value of the destination property
                destProp.SetValue(dest, JsonSerializer.Serialize(jsonObj));

            }
        }

    }
}
