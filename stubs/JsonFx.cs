// Stand-in for the JsonFx.Json library, which no registry here serves: only the members the
// library calls, handed on to Newtonsoft.Json. Public fields are the JSON keys.
using System.IO;

using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonReader
	{
		private readonly TextReader _input;

		public JsonReader(Stream input)
		{
			_input = new StreamReader(input);
		}

		public T Deserialize<T>()
		{
			return JsonConvert.DeserializeObject<T>(_input.ReadToEnd());
		}
	}

	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}
