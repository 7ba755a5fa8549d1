// Stand-in for the MiniJSON library, which no package registry serves: only the member the
// launcher calls, handing on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class MiniJsonHelper
    {
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
