using System;
using Pelvador.CMath;

namespace Example
{
	/// <summary>
	/// Evaluates each command-line argument, as the doc comment of CEval shows.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			CEval e = new CEval(true);
			e.VarList.Add("var1", 5.0);
			e.VarList.Add("var2", 6.0);
			e.AddUserFunction("TestMul","x*y","x","y");

			foreach(string arg in args)
			{
				double result=e.Eval(arg, true);
				if(e.GetLastError()!=CEval.Errors.NoError)
					Console.WriteLine(arg+" = "+e.GetLastError());
				else
					Console.WriteLine(arg+" = "+result);
			}
		}
	}
}
