using TORVITRO.Script;
using Xunit;

namespace Geometry.Tests
{
    public class ScriptTests
    {
        // RubyScript runs through the IronRuby stand-in, which hands on to IronPython.
        [Fact]
        public void PrintedTextIsTheResultWhenTheScriptGivesNone()
        {
            var script = new RubyScript();
            script.SetVariable("width", 4);
            object result = script.Execute("print(width * 5)");
            Assert.True(script.Processed);
            Assert.Equal("20", ((string)result).Trim());
        }

        [Fact]
        public void ASyntaxErrorIsKeptWithItsLine()
        {
            var script = new RubyScript();
            Assert.Null(script.Execute("x = 1\ny = (2 +\n"));
            Assert.True(script.Error);
            Assert.False(script.Processed);
            Assert.True(script.Exception.Line > 0);
        }

        // A parameter's formula in the script settings names its arguments in brackets.
        [Fact]
        public void AOneLetterArgumentOfAFormulaIsRead()
        {
            var command = new ScriptCommand();
            command.Expression = "=f(x)";
            Assert.Equal(new[] { "x" }, command.Arguments);
        }
    }
}
