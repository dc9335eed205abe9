using System.IO;
using System.Text;
using InfinityEngine.Utils;
using Xunit;

// One class, so that no two tests touch the static caches at once.
public class ReflectionUtilsTests {
	[Fact]
	public void FindTypeResolvesFullNamesAndNamespaceShorthand() {
		Assert.Equal(typeof(StringBuilder), ReflectionUtils.FindType("System.Text.StringBuilder"));
		Assert.Equal(typeof(ReflectionUtils), ReflectionUtils.FindType("Utils.ReflectionUtils"));
		Assert.Null(ReflectionUtils.FindType("No.Such.Type"));
		Assert.Null(ReflectionUtils.FindType(null));
	}

	[Fact]
	public void GetCachedPropertyFindsPropertiesAndGivesNullForAbsentNames() {
		Assert.Equal(typeof(int), ReflectionUtils.GetCachedProperty(typeof(StringBuilder), "Length")?.PropertyType);
		Assert.Null(ReflectionUtils.GetCachedProperty(typeof(StringBuilder), "Nope"));
		// StreamReader's field Null hides TextReader.Null.
		Assert.Equal(typeof(bool), ReflectionUtils.GetCachedProperty(typeof(StreamReader), "EndOfStream")?.PropertyType);
	}
}
