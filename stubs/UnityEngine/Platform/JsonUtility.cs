// Engine stand-in: JsonUtility — fields only, as the engine's serializer sees them, over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine {
 public static class JsonUtility {
  const int MaxDepth = 10;
  static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

  public static string ToJson(object obj) => ToJson(obj, false);
  public static string ToJson(object obj, bool prettyPrint) {
   if (obj == null) return "";
   using var stream = new MemoryStream();
   using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
    // A MonoBehaviour or ScriptableObject fails IsComposite because it derives from Object, so
    // this stub writes it as an empty object. Unity writes the serializable fields of such
    // objects.
    if (IsComposite(obj.GetType())) WriteObject(writer, obj, 0); else { writer.WriteStartObject(); writer.WriteEndObject(); }
   }
   return System.Text.Encoding.UTF8.GetString(stream.ToArray());
  }

  public static T FromJson<T>(string json) { var value = FromJson(json, typeof(T)); return value == null ? default : (T)value; }
  public static object FromJson(string json, Type type) {
   if (string.IsNullOrEmpty(json)) return null;
   if (type == null) throw new ArgumentNullException(nameof(type));
   if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
   var target = Create(type);
   Overwrite(json, target, null);
   return target;
  }

  /// <summary>Fills an existing object's fields from JSON (missing fields keep their values).
  /// <paramref name="resolve"/>, when given, turns a string naming a Resources path into an engine object for Object-typed fields.</summary>
  internal static void Overwrite(string json, object target, Func<string, Type, Object> resolve) {
   JsonDocument document;
   try { document = JsonDocument.Parse(json); } catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
   using (document) {
    if (document.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
    Fill(target, document.RootElement, 0, resolve);
   }
  }

  // ---- which fields ----
  internal static FieldInfo[] Fields(Type type) => fieldCache.GetOrAdd(type, t => {
   var chain = new List<Type>();
   for (var c = t; c != null && c != typeof(object) && !(typeof(Object).IsAssignableFrom(c) && c.Assembly == typeof(Object).Assembly); c = c.BaseType) chain.Insert(0, c);
   // Only public fields pass this filter, so a private field marked [SerializeField] is neither
   // written nor read here. Unity's serializer includes such fields.
   return chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
    .Where(f => f.IsPublic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && Serializable(f.FieldType)).ToArray();
  });

  static bool Serializable(Type t) {
   if (Simple(t) || typeof(Object).IsAssignableFrom(t)) return true;
   var element = Element(t);
   if (element != null) return Element(element) == null && Serializable(element);
   return IsComposite(t);
  }
  static bool Simple(Type t) => t == typeof(string) || t.IsEnum || (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr));
  /// <summary>[Serializable] classes/structs, and the engine's value types (vectors, colours).</summary>
  static bool IsComposite(Type t) => !Simple(t) && !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !t.IsArray && !typeof(Object).IsAssignableFrom(t) &&
   ((t.Attributes & TypeAttributes.Serializable) != 0 || (t.IsValueType && t.Namespace == "UnityEngine")) && !typeof(Delegate).IsAssignableFrom(t);
  /// <summary>Element type of T[] or List&lt;T&gt;, else null.</summary>
  static Type Element(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null)
   : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

  static object Create(Type t) {
   if (t.IsValueType) return Activator.CreateInstance(t);
   var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
   return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
  }
  static object Empty(Type t) => t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);

  // ---- writing ----
  static void WriteObject(Utf8JsonWriter w, object obj, int depth) {
   w.WriteStartObject();
   foreach (var f in Fields(obj.GetType())) { w.WritePropertyName(f.Name); WriteValue(w, f.FieldType, f.GetValue(obj), depth + 1); }
   w.WriteEndObject();
  }

  static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth) {
   if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
   else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
   else if (t == typeof(float) || t == typeof(double)) { double d = Convert.ToDouble(v); if (double.IsFinite(d)) { if (t == typeof(float)) w.WriteNumberValue((float)v); else w.WriteNumberValue(d); } else w.WriteNumberValue(0); }
   else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
   else if (Simple(t)) w.WriteNumberValue(Convert.ToInt64(v));
   else if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0); w.WriteEndObject(); }
   else if (Element(t) is Type element) {
    w.WriteStartArray();
    if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, element, item, depth);
    w.WriteEndArray();
   }
   else if (depth > MaxDepth) { w.WriteStartObject(); w.WriteEndObject(); }
   else WriteObject(w, v ?? Create(t), depth);
  }

  // ---- reading ----
  static object Fill(object target, JsonElement json, int depth, Func<string, Type, Object> resolve) {
   foreach (var f in Fields(target.GetType())) {
    object value = f.GetValue(target);
    if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty(f.Name, out var element)) value = Read(f.FieldType, element, value, depth + 1, resolve);
    f.SetValue(target, NotNull(f.FieldType, value, depth + 1));
   }
   return target;
  }

  /// <summary>The serializer never leaves nested serializable objects or lists null.</summary>
  static object NotNull(Type t, object value, int depth) =>
   value != null || depth > MaxDepth ? value : Element(t) != null ? Empty(t) : IsComposite(t) ? Fill(Create(t), default, depth, null) : null;

  static object Read(Type t, JsonElement e, object existing, int depth, Func<string, Type, Object> resolve) {
   var kind = e.ValueKind;
   if (t == typeof(string)) return kind == JsonValueKind.String ? e.GetString() : kind == JsonValueKind.Null ? null : kind == JsonValueKind.Number ? e.GetRawText() : existing;
   if (t == typeof(bool)) return kind == JsonValueKind.True || kind == JsonValueKind.False ? e.GetBoolean() : kind == JsonValueKind.Number ? e.GetDouble() != 0 : existing;
   if (Simple(t)) {
    if (kind != JsonValueKind.Number) return existing;
    if (t == typeof(float)) return (float)e.GetDouble();
    if (t == typeof(double)) return e.GetDouble();
    if (t == typeof(ulong)) return e.TryGetUInt64(out var u) ? u : (ulong)e.GetDouble();
    long n = e.TryGetInt64(out var l) ? l : (long)e.GetDouble();
    return t.IsEnum ? Enum.ToObject(t, n) : Convert.ChangeType(n, t);
   }
   if (typeof(Object).IsAssignableFrom(t)) return resolve != null && kind == JsonValueKind.String ? resolve(e.GetString(), t) : existing;
   if (Element(t) is Type element) {
    if (kind == JsonValueKind.Null) return Empty(t);
    if (kind != JsonValueKind.Array) return existing;
    var items = e.EnumerateArray().Select(item => NotNull(element, Read(element, item, element.IsValueType ? Activator.CreateInstance(element) : null, depth, resolve), depth)).ToList();
    if (t.IsArray) { var array = Array.CreateInstance(element, items.Count); for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i); return array; }
    var list = (IList)Activator.CreateInstance(t); foreach (var item in items) list.Add(item); return list;
   }
   if (kind != JsonValueKind.Object || depth > MaxDepth) return kind == JsonValueKind.Null ? null : existing;
   return Fill(existing ?? Create(t), e, depth, resolve);
  }
 }
}
