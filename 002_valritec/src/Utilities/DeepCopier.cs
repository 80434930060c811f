using Newtonsoft.Json;

namespace valritec.Utilities
{
    /// <summary>
    /// Copies request bodies, so that the copy logged can differ from what is sent.
    /// </summary>
    internal static class DeepCopier
    {
        public static object DeepCopy(object source)
        {
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source), source.GetType());
        }
    }
}
