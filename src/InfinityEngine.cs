/*
 * Resolves types from name strings and caches per-type reflection data such as properties, fields,
 * methods, extension methods and default values. It also holds lookup tables that turn a boxed
 * value into bool, int, float or a Unity struct. FindType and GetCachedProperty are the entry
 * points. Both fill static dictionaries on first use and reuse them on later calls. The assembly
 * snapshot taken by LoadAssemblies is shared by FindType and by every extension-method scan.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using InfinityEngine.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace InfinityEngine.Utils {
	/// <summary>
	/// A set of common reflection functions for working with objects in a generic way.
	/// </summary>
	public static class ReflectionUtils {
	/// <summary>
	/// Maps a requested name to the type it resolved to. Only successful lookups are stored, so a
	/// name that fails is searched again on every call.
	/// </summary>
	static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
	/// <summary>
	/// Per-type metadata, built on first request by CacheTypeIfNot and never rebuilt or evicted.
	/// </summary>
	static readonly Dictionary<Type, TypeInformation> cachedTypes = new Dictionary<Type, TypeInformation>();

	/// <summary>
	/// Keyed by the runtime type of the boxed source value. Unboxing needs the exact type (a boxed
	/// int cast to float throws InvalidCastException), so each source type gets its own delegate.
	/// For example, IntToBool gives 5 → true and FloatToBool gives 0f → false.
	/// </summary>
	static readonly Dictionary<Type, Func<object, bool>> BoolConverter = new Dictionary<Type, Func<object, bool>>() {
		{ typeof(bool), obj => (bool)obj},
		{ typeof(int), IntToBool},
		{ typeof(float), FloatToBool},
		{ typeof(byte), ByteToBool}
	};

	/// <summary>
	/// The byte entry unboxes as byte and then widens implicitly, so a boxed 200 becomes 200f.
	/// </summary>
	static readonly Dictionary<Type, Func<object, float>> FloatConverter = new Dictionary<Type, Func<object, float>>() {
		{ typeof(float), obj => (float)obj},
		{ typeof(int), IntToFloat},
		{ typeof(bool), BoolToFloat},
		{ typeof(byte), obj => (byte)obj},
	};

	/// <summary>
	/// FloatToInt casts, which truncates toward zero: 2.9f → 2 and -2.9f → -2.
	/// </summary>
	static readonly Dictionary<Type, Func<object, int>> IntConverter = new Dictionary<Type, Func<object, int>>() {
		{ typeof(int), obj => (int)obj},
		{ typeof(float), FloatToInt},
		{ typeof(bool), BoolToInt},
		{ typeof(byte), ByteToInt},
	};

	/// <summary>
	/// Each conversion keeps the first two components: x,y of vectors and quaternions, r,g of a
	/// color, and the position (not the size) of a Rect.
	/// </summary>
	static readonly Dictionary<Type, Func<object, Vector2>> Vector2Converter = new Dictionary<Type, Func<object, Vector2>>() {
		{ typeof(Vector2), obj => (Vector2)obj},
		{ typeof(Vector3), Vector3ToVector2},
		{ typeof(Vector4), Vector4ToVector2},
		{ typeof(Color), ColorToVector2},
		{ typeof(Quaternion), QuaternionToVector2},
		{ typeof(Rect), RectToVector2},
	};

	/// <summary>
	/// A Vector2 source gets z = 0. A Rect gives x, y and width, and drops its height.
	/// </summary>
	static readonly Dictionary<Type, Func<object, Vector3>> Vector3Converter = new Dictionary<Type, Func<object, Vector3>>() {
		{ typeof(Vector3), obj => (Vector3)obj},
		{ typeof(Vector2), Vector2ToVector3},
		{ typeof(Vector4), Vector4ToVector3},
		{ typeof(Color), ColorToVector3},
		{ typeof(Quaternion), QuaternionToVector3},
		{ typeof(Rect), RectToVector3},
	};

	/// <summary>
	/// Sources with fewer than four components leave the rest at 0. Rect maps to x, y, width,
	/// height in that order.
	/// </summary>
	static readonly Dictionary<Type, Func<object, Vector4>> Vector4Converter = new Dictionary<Type, Func<object, Vector4>>() {
		{ typeof(Vector4), obj => (Vector4)obj},
		{ typeof(Vector2), Vector2ToVector4},
		{ typeof(Vector3), Vector3ToVector4},
		{ typeof(Color), ColorToVector4},
		{ typeof(Quaternion), QuaternionToVector4},
		{ typeof(Rect), RectToVector4},
	};

	/// <summary>
	/// Missing components become 0, alpha included, so Vector3(1,0,0) yields Color(1,0,0,0), which
	/// is fully transparent.
	/// </summary>
	static readonly Dictionary<Type, Func<object, Color>> ColorConverter = new Dictionary<Type, Func<object, Color>>() {
		{ typeof(Color), obj => (Color)obj},
		{ typeof(Vector2), Vector2ToColor},
		{ typeof(Vector3), Vector3ToColor},
		{ typeof(Vector4), Vector4ToColor},
		{ typeof(Quaternion), QuaternionToColor},
		{ typeof(Rect), RectToColor},
	};

	/// <summary>
	/// Components are copied straight across with no Euler conversion or normalization.
	/// Vector3(0,90,0) becomes Quaternion(0,90,0,0).
	/// </summary>
	static readonly Dictionary<Type, Func<object, Quaternion>> QuaternionConverter = new Dictionary<Type, Func<object, Quaternion>>() {
		{ typeof(Quaternion), obj => (Quaternion)obj},
		{ typeof(Vector2), Vector2ToQuaternion},
		{ typeof(Vector3), Vector3ToQuaternion},
		{ typeof(Vector4), Vector4ToQuaternion},
		{ typeof(Color), ColorToQuaternion},
		{ typeof(Rect), RectToQuaternion},
	};

	/// <summary>
	/// Components fill x, y, width, height in order. A Vector2 gives a zero-size Rect at that
	/// point.
	/// </summary>
	static readonly Dictionary<Type, Func<object, Rect>> RectConverter = new Dictionary<Type, Func<object, Rect>>() {
		{ typeof(Rect), obj => (Rect)obj},
		{ typeof(Vector2), Vector2ToRect},
		{ typeof(Vector3), Vector3ToRect},
		{ typeof(Vector4), Vector4ToRect},
		{ typeof(Color), ColorToRect},
		{ typeof(Quaternion), QuaternionToRect},
	};

	/// <summary>
	/// Static initializers run in textual order, so this must stay above the GetMethod calls below.
	/// Otherwise they would see empty flags and find nothing.
	/// </summary>
	static BindingFlags s_flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;

	static MethodInfo s_iEnumerableToArrayMethod = typeof(ReflectionUtils).GetMethod("_CastIEnumerable", s_flags);
	static MethodInfo s_explicitCastMethod = typeof(ReflectionUtils).GetMethod("_TryCastObject", s_flags);
	/// <summary>
	/// Closed over a concrete type in the TypeInformation constructor to produce that type's
	/// default value.
	/// </summary>
	static MethodInfo s_defaultValueMethod = typeof(ReflectionUtils).GetMethod("_GetDefaultValueOf", s_flags);

	/// <summary>
	/// Null means LoadAssemblies has not run yet. Once filled, the list holds each assembly's full
	/// name, in the same order as s_assemblies.
	/// </summary>
	internal static List<string> s_assemblyNames;
	internal static Assembly[] s_assemblies;
	/// <summary>
	/// typeof(Enum) matches only Enum itself and not concrete enum types, which is why the
	/// TypeInformation constructor also checks IsEnum.
	/// </summary>
	internal static HashSet<Type> s_builtinTypes = new HashSet<Type>{
		typeof(int), typeof(float), typeof(double), typeof(short), typeof(long), typeof(byte), typeof(decimal), typeof(bool), typeof(string), typeof(String), typeof(char), typeof(double), typeof(StringBuilder), typeof(Enum),
		typeof(int[]), typeof(float[]), typeof(double[]), typeof(short[]), typeof(long[]), typeof(byte[]), typeof(decimal[]), typeof(bool[]), typeof(string[]), typeof(String[]), typeof(char[]), typeof(double[]), typeof(StringBuilder[]), typeof(Enum[]),
		typeof(List<int>), typeof(List<float>), typeof(List<double>), typeof(List<short>), typeof(List<long>), typeof(List<byte>), typeof(List<decimal>), typeof(List<bool>), typeof(List<string>), typeof(List<String>), typeof(List<char>), typeof(List<double>), typeof(List<StringBuilder>), typeof(List<Enum>),

		typeof(DateTime), typeof(uint), typeof(ushort), typeof(uint), typeof(nuint), typeof(ulong), typeof(DateTime[]), typeof(uint[]), typeof(ushort[]), typeof(uint[]), typeof(nuint[]), typeof(ulong[]), typeof(List<DateTime>), typeof(List<uint>), typeof(List<ushort>), typeof(List<uint>), typeof(List<nuint>), typeof(List<ulong>),
	};

	internal static Type s_listType = typeof(List<>);
	internal static Type s_dictionaryType = typeof(Dictionary<,>);

	/// <summary>
	/// Snapshot of one type's members, taken once when the object is built and held in cachedTypes.
	/// </summary>
	internal class TypeInformation {
		/// <summary>
		/// FlattenHierarchy adds public and protected static members of base classes to the type's
		/// own members.
		/// </summary>
		internal static BindingFlags Flags =  BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

		internal readonly bool isBuiltin;
		internal readonly Type type;
		internal readonly object defaultValue;

		internal readonly Dictionary<string, MethodInfo> methodsCache;
		internal readonly Dictionary<string, FieldInfo> fieldsCache;
		internal readonly Dictionary<string, PropertyInfo> propertiesCache;
		internal readonly Dictionary<Type, bool> decorators;

		internal readonly MethodInfo[] methods;
		internal readonly MethodInfo[] extensionMethods;

		internal readonly FieldInfo[] fields;
		internal readonly PropertyInfo[] properties;

		/// <summary>
		/// Construction is expensive because GetExtensionMethods scans every type in every loaded
		/// assembly. CacheTypeIfNot ensures it runs at most once per successfully cached type.
		/// </summary>
		internal TypeInformation(Type type) {
			this.type = type;
			this.isBuiltin = type.IsEnum || s_builtinTypes.Contains(type);

			this.methods = type.GetMethods(Flags);
			this.extensionMethods = GetExtensionMethods();

			this.fields = type.GetFields(Flags);
			this.properties = type.GetProperties(Flags);

			// Overloads share a name, so only one MethodInfo per name is kept. Without this
			// reduction ToDictionary would throw on the repeated key.
			this.methodsCache = methods.DistinctBy(e => e.Name).ToDictionary(e => e.Name, e => e);
			// Fields and properties are reduced the same way, so a field that hides a base one or a
			// second indexer keeps only its first entry.
			this.fieldsCache = fields.DistinctBy(e => e.Name).ToDictionary(e => e.Name, e => e);
			this.propertiesCache = properties.DistinctBy(e => e.Name).ToDictionary(e => e.Name, e => e);
			this.decorators = new Dictionary<Type, bool>();
			// Gives null for reference types and a boxed zero value for value types, for example 0
			// for int or (0,0,0) for Vector3.
			this.defaultValue = s_defaultValueMethod.MakeGenericMethod(type).Invoke(null, null);
		}

		internal MethodInfo[] GetExtensionMethods() {
			// Ensures s_assemblies is filled before the query reads it.
			LoadAssemblies();

			// Static classes are sealed, non-generic, top-level types, so the where clause narrows
			// the search to the classes that can declare extension methods. The first parameter
			// must equal this type exactly, so extensions declared on a base class, an interface
			// or a generic parameter are not collected.
			var methods = (from assembly in s_assemblies
						from type in assembly.GetTypes()
						where type.IsSealed && !type.IsGenericType && !type.IsNested
						from method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
						where method.IsDefined(typeof(ExtensionAttribute), false)
						where method.GetParameters()[0].ParameterType == this.type
						select method);

			return methods.ToArray();
		}
	}

	/// <summary>
	/// Runs its body only once. Assemblies loaded into the domain after the first call are never
	/// searched.
	/// </summary>
	static void LoadAssemblies() {
		if (s_assemblyNames == null) {
			s_assemblyNames = new List<string>();
			s_assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var assembly in s_assemblies) {
				s_assemblyNames.Add(assembly.FullName);
			}
		}
	}

	/// <summary>
	/// The constructor runs before Add, so if it throws, nothing is stored and the next request
	/// tries again.
	/// </summary>
	static void CacheTypeIfNot(Type type){
        if (cachedTypes.ContainsKey(type)) return;
        cachedTypes.Add(type, new TypeInformation(type));
	}

	/// <summary>
	/// Returns null when the name is unknown. A null name makes TryGetValue throw, which lands in
	/// the catch block and is logged.
	/// </summary>
	public static Type FindType(string name) {
		try
		{
			cache.TryGetValue(name, out Type result);
			if (result == null)
			{
				LoadAssemblies();
				// The first pass appends each full assembly name: "Game.Player" is tried as
				// "Game.Player,Game, Version=…".
				foreach (string assemblyname in s_assemblyNames) // first, try for the original assembly
				{
					result = Type.GetType(name + "," + assemblyname);
					if (result != null)
						break;
				}
				if (result == null) // otherwise, use namespace shorthand
				{
					// The second pass treats the assembly's simple name as a namespace prefix. For
					// name "Player" and assembly "Game, Version=…", the tried name is
					// "Game.Player,Game, Version=…".
					foreach (string assemblyname in s_assemblyNames)
					{
						// The simple name is everything before the first comma of the full name.
						string assembly = assemblyname.Substring(0, assemblyname.IndexOf(",", StringComparison.Ordinal));
						result = Type.GetType($"{assembly}.{name},{assemblyname}");
						if (result != null)
							break;
					}
				}
				// Returns before the Add below, so failed names never enter the cache.
				if (result == null)
					return null;
			}
			else
			{
				return result;
			}
            cache.Add(name, result);
            return result;
        }
        catch (Exception ex) {
			// Any exception during lookup is logged here, and the method falls through to return
			// null.
			Debug.LogError($"Reflection Utils : Can't find the type ({name})\n {ex}");
		}
		return null;
	}

	/// <summary>
	/// Looks up a property by exact name, building the type's metadata on first use. A missing
	/// name, a null type or a failure while building the metadata all end in the catch and return
	/// null.
	/// </summary>
	public static PropertyInfo GetCachedProperty(Type type, string name) {
		try {
			CacheTypeIfNot(type);
			// Because propertiesCache keeps one entry per name, an indexer name such as Item
			// returns only the first indexer found.
			return cachedTypes[type].propertiesCache[name];
		}
		catch {
			return null;
		}
	}

	/// <summary>
	/// Found by name through s_defaultValueMethod; gives the default value of T.
	/// </summary>
	static T _GetDefaultValueOf<T>() { return default; }

	static bool IntToBool(object obj) { return ((int)obj) != 0; }
	static bool FloatToBool(object obj) { return ((float)obj) != 0; }
	static bool ByteToBool(object obj) { return ((byte)obj) != 0; }

	static float BoolToFloat(object obj) { return ((bool)obj) ? 1 : 0; }
	static float IntToFloat(object obj) { return ((int)obj); }

	static int BoolToInt(object obj) { return ((bool)obj) ? 1 : 0; }
	static int FloatToInt(object obj) { return ((int)((float)obj)); }
	static int ByteToInt(object obj) { return ((byte)obj); }

	static Color Vector2ToColor(object obj) { Vector2 cast = (Vector2)obj; return new Color(cast.x, cast.y, 0, 0); }
	static Color Vector3ToColor(object obj) { Vector3 cast = (Vector3)obj; return new Color(cast.x, cast.y, cast.z, 0); }
	static Color Vector4ToColor(object obj) { Vector4 cast = (Vector4)obj; return new Color(cast.x, cast.y, cast.z, cast.w); }
	static Color RectToColor(object obj) { Rect cast = (Rect)obj; return new Color(cast.x, cast.y, cast.width, cast.height); }
	static Color QuaternionToColor(object obj) { Quaternion cast = (Quaternion)obj; return new Color(cast.x, cast.y, cast.z, cast.w); }

	static Vector2 Vector3ToVector2(object obj) { Vector3 cast = (Vector3)obj; return new Vector2(cast.x, cast.y); }
	static Vector2 Vector4ToVector2(object obj) { Vector4 cast = (Vector4)obj; return new Vector2(cast.x, cast.y); }
	static Vector2 QuaternionToVector2(object obj) { Quaternion cast = (Quaternion)obj; return new Vector2(cast.x, cast.y); }
	static Vector2 RectToVector2(object obj) { Rect cast = (Rect)obj; return new Vector2(cast.x, cast.y); }
	static Vector2 ColorToVector2(object obj) { Color cast = (Color)obj; return new Vector2(cast.r, cast.g); }

	static Vector3 Vector2ToVector3(object obj) { Vector2 cast = (Vector2)obj; return new Vector3(cast.x, cast.y); }
	static Vector3 Vector4ToVector3(object obj) { Vector4 cast = (Vector4)obj; return new Vector3(cast.x, cast.y, cast.z); }
	static Vector3 QuaternionToVector3(object obj) { Quaternion cast = (Quaternion)obj; return new Vector3(cast.x, cast.y, cast.z); }
	static Vector3 RectToVector3(object obj) { Rect cast = (Rect)obj; return new Vector3(cast.x, cast.y, cast.width); }
	static Vector3 ColorToVector3(object obj) { Color cast = (Color)obj; return new Vector3(cast.r, cast.g, cast.b); }

	static Vector4 Vector2ToVector4(object obj) { Vector2 cast = (Vector2)obj; return new Vector4(cast.x, cast.y); }
	static Vector4 Vector3ToVector4(object obj) { Vector3 cast = (Vector3)obj; return new Vector4(cast.x, cast.y, cast.z); }
	static Vector4 QuaternionToVector4(object obj) { Quaternion cast = (Quaternion)obj; return new Vector4(cast.x, cast.y, cast.z, cast.w); }
	static Vector4 RectToVector4(object obj) { Rect cast = (Rect)obj; return new Vector4(cast.x, cast.y, cast.width, cast.height); }
	static Vector4 ColorToVector4(object obj) { Color cast = (Color)obj; return new Vector4(cast.r, cast.g, cast.b, cast.a); }

	static Rect Vector2ToRect(object obj) { Vector2 cast = (Vector2)obj; return new Rect(cast.x, cast.y, 0, 0); }
	static Rect Vector3ToRect(object obj) { Vector3 cast = (Vector3)obj; return new Rect(cast.x, cast.y, cast.z, 0); }
	static Rect QuaternionToRect(object obj) { Quaternion cast = (Quaternion)obj; return new Rect(cast.x, cast.y, cast.z, cast.w); }
	static Rect Vector4ToRect(object obj) { Vector4 cast = (Vector4)obj; return new Rect(cast.x, cast.y, cast.z, cast.w); }
	static Rect ColorToRect(object obj) { Color cast = (Color)obj; return new Rect(cast.r, cast.g, cast.b, cast.a); }

	static Quaternion Vector2ToQuaternion(object obj) { Vector2 cast = (Vector2)obj; return new Quaternion(cast.x, cast.y, 0, 0); }
	static Quaternion Vector3ToQuaternion(object obj) { Vector3 cast = (Vector3)obj; return new Quaternion(cast.x, cast.y, cast.z, 0); }
	static Quaternion Vector4ToQuaternion(object obj) { Vector4 cast = (Vector4)obj; return new Quaternion(cast.x, cast.y, cast.z, cast.w); }
	static Quaternion RectToQuaternion(object obj) { Rect cast = (Rect)obj; return new Quaternion(cast.x, cast.y, cast.width, cast.height); }
	static Quaternion ColorToQuaternion(object obj) { Color cast = (Color)obj; return new Quaternion(cast.r, cast.g, cast.b, cast.a); }
}
}
