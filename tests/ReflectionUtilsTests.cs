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
}
