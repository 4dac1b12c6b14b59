/*
 * Checks the formula evaluator, the enum and text helpers, the indexing extension and seeded
 * weighted draws against fixed literal inputs. Tests share no state, so they can run in any order.
 */
using System;
using System.Linq;
using Common;
using Game.Utils;
using InGame.Utils;
using Xunit;

namespace Game.Tests
{
    public class MathEvaluatorTests
    {
        /// <summary>
        /// 8-3-2 gives 3, so minus folds left, and 2^3*2 gives 16, so ^ binds before *; true
        /// comparisons and logic give 1, and an empty string gives 0.
        /// </summary>
        [Theory]
        [InlineData("2+3*4", 14)]
        [InlineData("(2+3)*4", 20)]
        [InlineData("8-3-2", 3)]
        [InlineData("2^3*2", 16)]
        [InlineData("-3+5", 2)]
        [InlineData("$abs-3", 3)]
        [InlineData("3$max5+1", 6)]
        [InlineData("1+1==2 && 3>2", 1)]
        [InlineData("!(2<1) || 0", 1)]
        [InlineData("7%4", 3)]
        [InlineData(" 1.5 * 2 ", 3)]
        [InlineData("", 0)]
        public void EvaluatesByPrecedence(string expression, double expected)
        {
            // The third argument compares the doubles to six decimal places.
            Assert.Equal(expected, MathEvaluator.Evaluate(expression), 6);
        }

        [Fact]
        public void UnknownTokensCountAsZeroUnlessFailOnToken()
        {
            Assert.Equal(2, MathEvaluator.Evaluate("ab+2"));
            // With the second argument true, the same input gives 0 instead of 2.
            Assert.Equal(0, MathEvaluator.Evaluate("ab+2", true));
        }

        [Fact]
        public void MalformedExpressionFailsWithTheFormulaInTheMessage()
        {
            // EvaluateCaught is expected to wrap the ArgumentException for 2**3 in a plain
            // Exception whose message repeats the formula.
            var e = Assert.Throws<Exception>(() => MathEvaluator.EvaluateCaught("2**3"));
            Assert.Contains("2**3", e.Message);
            Assert.IsType<ArgumentException>(e.InnerException);
        }
    }

    public class TextAndLinqTests
    {
        private enum Flags { None = 0, A = 1, B = 2, C = 4 }

        [Fact]
        public void ParseFlagsOrsTheNamedFlagsAndStopsOnAMiss()
        {
            Assert.Equal(3, TextUtils.ParseFlags<Flags>("A, B"));
            // X is not a member, so the call returns the given fallback -1.
            Assert.Equal(-1, TextUtils.ParseFlags<Flags>("A|X|C", -1));
            Assert.Equal(4, TextUtils.ParseEnum<Flags>("C"));
        }

        [Fact]
        public void FormatConvertAndRemoveChars()
        {
            Assert.Equal("{1, 2}", new[] { 1, 2 }.FormatConvert(i => i.ToString()));
            Assert.Equal("{}", new int[0].FormatConvert(i => i.ToString()));
            Assert.Equal("abc", "a b\tc".RemoveChars(' ', '\t'));
            Assert.Equal("Hero", TextUtils.FirstCaps("hero"));
        }

        [Fact]
        public void ElementAtCheckedWrapsAndGivesDefaultOnEmpty()
        {
            var list = new[] { 10, 20, 30 };
            // Index 4 on three items wraps to 1, giving 20, and -1 maps to the last item.
            Assert.Equal(20, list.ElementAtChecked(4));
            Assert.Equal(30, list.ElementAtChecked(-1));
            Assert.Equal(0, new int[0].ElementAtChecked(2));
        }

        [Fact]
        public void SeededTwisterDrawsTheSameWeightedSequence()
        {
            var items = new[] { "a", "b", "c" };
            var first = new MersenneTwister(42);
            var second = new MersenneTwister(42);
            // A weight of 0 keeps b from being drawn, and equal seeds must give equal sequences.
            var drawsA = Enumerable.Range(0, 20).Select(_ => items.DrawRandomWeighted(s => s == "b" ? 0f : 1f, first)).ToArray();
            var drawsB = Enumerable.Range(0, 20).Select(_ => items.DrawRandomWeighted(s => s == "b" ? 0f : 1f, second)).ToArray();
            Assert.Equal(drawsA, drawsB);
            Assert.DoesNotContain("b", drawsA);
        }
    }
}
