// Replacement for the JSONObject asset-store library, written from the launcher's calls. Parsing
// is handed on to System.Text.Json; an object's keys and list stay in document order.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public double n;

	public bool IsObject { get { return type == Type.OBJECT; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsString { get { return type == Type.STRING; } }
	public int Count { get { return list == null ? -1 : list.Count; } }
	public JSONObject this[int index] { get { return list[index]; } }

	/// <summary>Throws on malformed text. Not strict: comments and trailing commas pass.</summary>
	public static JSONObject Create(string val, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		var options = new JsonDocumentOptions
		{
			AllowTrailingCommas = !strict,
			CommentHandling = strict ? JsonCommentHandling.Disallow : JsonCommentHandling.Skip,
			MaxDepth = maxDepth > 0 ? maxDepth : 0,
		};
		using (var doc = JsonDocument.Parse(val, options))
		{
			return From(doc.RootElement);
		}
	}

	static JSONObject From(JsonElement element)
	{
		var obj = new JSONObject();
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				obj.type = Type.OBJECT;
				obj.keys = new List<string>();
				obj.list = new List<JSONObject>();
				foreach (var property in element.EnumerateObject())
				{
					obj.keys.Add(property.Name);
					obj.list.Add(From(property.Value));
				}
				break;
			case JsonValueKind.Array:
				obj.type = Type.ARRAY;
				obj.list = new List<JSONObject>();
				foreach (var item in element.EnumerateArray()) obj.list.Add(From(item));
				break;
			case JsonValueKind.String:
				obj.type = Type.STRING;
				obj.str = element.GetString();
				break;
			case JsonValueKind.Number:
				obj.type = Type.NUMBER;
				obj.n = element.GetDouble();
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				// True and false are typed BOOL, but this stub keeps no value for them, unlike the
				// JSONObject library, which stores it in its b field.
				obj.type = Type.BOOL;
				break;
		}
		return obj;
	}

	/// <summary>The first field of that name, or null.</summary>
	public JSONObject GetField(string name)
	{
		int index = IsObject ? keys.IndexOf(name) : -1;
		return index < 0 ? null : list[index];
	}

	public void GetField(ref string field, string name, string fallback)
	{
		var value = GetField(name);
		field = value != null && value.IsString ? value.str : fallback;
	}

	public void GetField(ref int field, string name, int fallback)
	{
		var value = GetField(name);
		field = value != null && value.type == Type.NUMBER ? (int)value.n : fallback;
	}
}
