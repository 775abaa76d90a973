/*
 * Checks by reflection that the resource class exposes 62 non-public static string properties,
 * that each reads back a non-empty value, and that one of them holds the expected text.
 */
using System.Linq;
using System.Reflection;
using Xunit;

namespace norvivia.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void EveryStringTheResourceClassReadsIsEmbedded()
        {
            PropertyInfo[] strings = typeof(NorviviaLocalResource).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string)).ToArray();
            Assert.Equal(62, strings.Length);
            Assert.All(strings, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
            Assert.Equal("DNS Server", NorviviaLocalResource.connectionTest1);
        }
    }
}
