// Stand-in for System.Web.Extensions (System.Web.Script.Serialization), which .NET no longer ships: JSON read
// and written by Newtonsoft.Json, public fields and properties alike.
using Newtonsoft.Json;

namespace System.Web.Script.Serialization
{
    public class JavaScriptSerializer
    {
        public T Deserialize<T>(string input) { return JsonConvert.DeserializeObject<T>(input); }

        public string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
    }
}
