// Stand-in for the Json helper that CouponManager calls; hands on to Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Json {
    /// <summary>A JSON object as a Dictionary, arrays as lists, values as they are; null for text that is not JSON.</summary>
    public static object Deserialize(string json) {
        try {
            return Convert(JToken.Parse(json));
        }
        catch (JsonReaderException) {
            return null;
        }
    }

    static object Convert(JToken token) {
        var obj = token as JObject;
        if (obj != null) {
            var d = new Dictionary<string, object>();
            foreach (var p in obj.Properties()) d[p.Name] = Convert(p.Value);
            return d;
        }
        var array = token as JArray;
        if (array != null) {
            var list = new List<object>();
            foreach (var t in array) list.Add(Convert(t));
            return list;
        }
        return ((JValue)token).Value;
    }
}
