/*
 * Checks that CreateParameter writes the added keys in ParameterKey order rather than insertion
 * order, formats each value by its conversion type, and that adding a key again replaces its
 * value.
 */
using TOF_Simulator.HttpInterface;
using Xunit;

namespace TOF_Simulator.Tests
{
	public class CommandParamTests
	{
		[Fact]
		public void CreateParameterJoinsSetKeysInKeyOrderWithTheirConversions()
		{
			CommandParam param = new CommandParam();
			param.Add(ParameterKey.data, (ushort)0xff);
			param.Add(ParameterKey.func, CommandFunction.Set);
			param.Add(ParameterKey.address, (ushort)0x1a);
			param.Add(ParameterKey.device, "AFE");
			// The indexer changes only how address is written; data, left alone, still comes out
			// as two hex digits.
			param[ParameterKey.address] = ParameterConvertType.Hex4String;

			Assert.Equal("func=Set&device=AFE&address=0x001A&data=0xFF", param.CreateParameter("&", "="));

			CommandParam decimals = new CommandParam();
			decimals.Add(ParameterKey.value, (ushort)40000);
			Assert.Equal("value=40000", decimals.CreateParameter("&", "="));
			// The second Add replaces the first value rather than adding a second pair, and a
			// negative int is written in decimal.
			decimals.Add(ParameterKey.value, -5);
			Assert.Equal("value=-5", decimals.CreateParameter("&", "="));
		}
	}
}
