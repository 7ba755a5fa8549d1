// Stand-in for the MiniJSON library, which no package registry serves: only the member the
// launcher calls, handing on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }
    }
}
