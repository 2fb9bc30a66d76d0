/*
 * Checks the CEval expression evaluator: operator precedence, built-in functions, bracket kinds,
 * number parsing under another culture, variables, user functions and error codes. Most cases use
 * two helpers that build a fresh evaluator for each expression, so only user functions carry state
 * between evaluations. Value fails on any error before the number is compared, while ErrorOf only
 * returns the error code.
 */
using System.Globalization;
using Xunit;

namespace Pelvador.CMath.Tests
{
	/// <summary>
	/// User functions and the operator table are static in CEval, so all tests stay in this one
	/// class, which xunit runs one test at a time.
	/// </summary>
	public class CEvalTests
	{
		static CEval.Errors ErrorOf(string expression)
		{
			CEval e=new CEval(true);
			e.Eval(expression, true);
			return e.GetLastError();
		}

		static double Value(string expression)
		{
			CEval e=new CEval(true);
			double result=e.Eval(expression, true);
			// Checking the error first makes a rejected expression fail here with its error code,
			// not as a wrong number.
			Assert.Equal(CEval.Errors.NoError, e.GetLastError());
			return result;
		}

		/// <summary>
		/// The cases fix precedence and grouping: "8-3-2" gives 3, so minus groups left, and "-2^2"
		/// gives -4, so the power applies before the sign.
		/// </summary>
		[Theory]
		[InlineData("2+3*4", 14)]
		[InlineData("8-3-2", 3)]
		[InlineData("7/2", 3.5)]
		[InlineData("7\\2", 3)]
		[InlineData("2^3*2", 16)]
		[InlineData("7%3+1", 2)]
		[InlineData("-2^2", -4)]
		[InlineData("2*-3", -6)]
		[InlineData("3!", 6)]
		[InlineData("3!-1", 5)]
		[InlineData("2^-3", 0.125)]
		[InlineData("--2", 2)]
		[InlineData("|-3|-1", 2)]
		[InlineData("-|-3|", -3)]
		public void Arithmetic(string expression, double expected)
		{
			// The third argument compares both values rounded to 9 decimal places, which absorbs
			// floating-point noise such as in sin(pi/2).
			Assert.Equal(expected, Value(expression), 9);
		}

		[Theory]
		[InlineData("sqr(16)", 4)]
		[InlineData("ln(e)", 1)]
		[InlineData("log(1000)", 3)]
		[InlineData("max(2,5)", 5)]
		[InlineData("min(2,5)", 2)]
		[InlineData("max(1+2,3*4)", 12)]
		[InlineData("min(2*3,-1)", -1)]
		[InlineData("max(2,|-7|)", 7)]
		[InlineData("sin(pi/2)", 1)]
		[InlineData("abs(2-5)+sgn(0-4)", 2)]
		public void Functions(string expression, double expected)
		{
			Assert.Equal(expected, Value(expression), 9);
		}

		[Theory]
		[InlineData("(2+3)*4", 20)]
		[InlineData("[3.7]", 3)]
		[InlineData("|2-5|*2", 6)]
		[InlineData("{2-5}", 3)]
		public void Brackets(string expression, double expected)
		{
			Assert.Equal(expected, Value(expression), 9);
		}

		[Fact]
		public void NumbersUseTheDotInAnyCulture()
		{
			CultureInfo culture=CultureInfo.CurrentCulture;
			// German culture uses a comma as the decimal separator, so a parser that followed the
			// current culture would misread "3.7".
			CultureInfo.CurrentCulture=new CultureInfo("de-DE");
			try
			{
				Assert.Equal(7.4, Value("3.7*2"), 9);
				Assert.Equal(7.4, Value("2*3.7"), 9);
			}
			finally
			{
				// Restored in finally so a failed assertion does not leave the culture changed for
				// later tests.
				CultureInfo.CurrentCulture=culture;
			}
		}

		[Fact]
		public void VariablesAndExpression()
		{
			CEval e=new CEval(true);
			// Setting the expression before the variables exist gives no error, because names are
			// looked up only when Eval runs.
			e.Expression="var1*var2-1";
			Assert.Equal(CEval.Errors.NoError, e.GetLastError());
			e.VarList.Add("var1", 5.0);
			e.VarList.Add("var2", 6.0);
			// Eval without arguments reuses the stored expression with current values: 5*6-1 is
			// 29, then 2*6-1 is 11.
			Assert.Equal(29, e.Eval());
			e.VarList["var1"]=2.0;
			Assert.Equal(11, e.Eval());
		}

		[Fact]
		public void UserFunctions()
		{
			CEval e=new CEval(true);
			e.AddUserFunction("Sub","x-y","x","y");
			e.AddUserFunction("Div","x/y","x","y");
			try
			{
				Assert.Equal(7, e.Eval("Sub(10,3)", true));
				Assert.Equal(9, e.Eval("2*Sub(7,3)+1", true));
				Assert.Equal(5, e.Eval("Sub(2,-3)", true));
				Assert.Equal(0.25, e.Eval("Div(1,4)", true));
				e.Eval("Div(1,0)+1", true);
				Assert.Equal(CEval.Errors.Division_ByZero, e.GetLastError());
				Assert.Equal(new object[] { "Sub(x,y)=x-y", "Div(x,y)=x/y" }, e.GetUserFunctions().ToArray());
			}
			finally
			{
				// User functions are static, so they are removed even when an assertion fails, and
				// a second removal returns false.
				Assert.True(e.RemoveUserFunction("Div"));
				Assert.True(e.RemoveUserFunction("Sub"));
			}
			Assert.False(e.RemoveUserFunction("Sub"));
			Assert.Empty(e.GetUserFunctions());
			// Once removed, a call to the name is reported as an undefined variable.
			Assert.Equal(CEval.Errors.Variable_NotDefined, ErrorOf("Sub(10,3)"));
		}

		[Theory]
		[InlineData("2+3", CEval.Errors.NoError)]
		[InlineData("(2+3", CEval.Errors.Parenthes_Close)]
		[InlineData("2+3)", CEval.Errors.Parenthes_Open)]
		[InlineData("1,2", CEval.Errors.Parenthes_Open)]
		[InlineData("[2+3", CEval.Errors.Bracket_Close)]
		[InlineData("2+3]", CEval.Errors.Bracket_Open)]
		[InlineData("|2-3", CEval.Errors.Abs_Close)]
		[InlineData("2-3|", CEval.Errors.Abs_Open)]
		[InlineData("2*zz", CEval.Errors.Variable_NotDefined)]
		[InlineData("1/0", CEval.Errors.Division_ByZero)]
		[InlineData("1\\0", CEval.Errors.Division_ByZero)]
		[InlineData("sqr(0-4)", CEval.Errors.Sqrt_BelowZero)]
		[InlineData("ln(0-1)", CEval.Errors.Log_BelowZero)]
		[InlineData("1.2.3", CEval.Errors.Invalid_Number)]
		[InlineData("1.2.3+1", CEval.Errors.Invalid_Number)]
		[InlineData("()", CEval.Errors.Invalid_Syntax)]
		[InlineData("max(3)", CEval.Errors.Invalid_Syntax)]
		[InlineData("asin(2)", CEval.Errors.NotInBound)]
		public void Errors(string expression, CEval.Errors expected)
		{
			Assert.Equal(expected, ErrorOf(expression));
		}
	}
}
