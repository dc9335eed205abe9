// Plays the caller: finds a type by name, then looks up each named property of it.
using System;
using System.Linq;
using InfinityEngine.Utils;

if (args.Length == 0) {
	Console.Error.WriteLine("usage: dotnet run --project example -- TYPE [PROPERTY ...]");
	return 2;
}
var type = ReflectionUtils.FindType(args[0]);
if (type == null) {
	Console.WriteLine($"{args[0]}: not found");
	return 1;
}
Console.WriteLine(type.AssemblyQualifiedName);
foreach (var name in args.Skip(1)) {
	var property = ReflectionUtils.GetCachedProperty(type, name);
	Console.WriteLine(property == null ? $"{name}: not found" : $"{name}: {property.PropertyType.FullName}");
}
return 0;
