using System;
using System.Collections;
using System.Globalization;

namespace Pelvador.CMath
{
	/// <summary>
	/// Summary description for CEval.
	/// <remarks>
	/// It can evaluate math expressions
	/// It supports these operators:
	///		+	-	*	/	\	^	%	!
	///
	/// It supports these functions:
	///		abs		sin		cos		tan		sqr		log		ln		fact
	///		atan	sinh	cosh	tanh	asinh	acosh	atanh	exp		int
	///		sgn		asin	acos	max		min
	///		
	///	pi and e are defined
	///
	///	You can add your own variables using:
	///
	///		CEval e = new CEval(true);
	///		e.VarList.Add("var1", 5.0);
	///		e.VarList.Add("var2", 6.0);
	///		e.Expression = "var1+var2";
	///		e.Eval();
	/// </remarks>
	///
	/// You can also define your own functions:
	/// example:
	///		CEval e = new CEval(true);
	///		e.AddUserFunction("TestMul","x*y","x","y");
	///		e.Expression="7*2+TestMul(3,4)+9";
	///		double result=e.Eval();
	/// </summary>
	public class CEval
	{
		public const string About="CEval: Pelvador Dorbenia Expression Evaluator CopyRight 2003-2004";

		private bool	ProcessuFunc;				//true if user funcs are allowed

		public Hashtable VarList=new Hashtable();	//Will be filled in the constructor
		private	string m_Exp;						//Contains the current Expression
													//this is property to accept the user input
													//and to immediately convert it to post-fixed form

		public string Expression
		{
			get
			{
				return m_Exp;
			}
			// Setting the expression only compiles it to postfix form. Call Eval() to get a value.
			set
			{
				Eval(value, false);
			}
		}

		private	 ArrayList PostFixed = new ArrayList();
													//Contains the post-fixed form of the Expression
		/// <summary>
		/// Evaluate the final expression using a post-fixed analysis
		/// </summary>
		/// <returns>output of the final expression</returns>
		public double Eval()
		{
			SetLastError(Errors.NoError);

			Stack		s=new Stack();

			foreach(Object o in PostFixed)
			{
				if(o is double)
				{
					//Processing of number
					s.Push(o);
					continue;
				}
				if(o is string)
				{
					//Processing of variable
					if(VarList[o]!=null)
					{
						s.Push(VarList[o]);
					}
					else
					{
						SetLastError(Errors.Variable_NotDefined);
						return 0;
					}
					continue;
				}
				if(o is Operator)
				{
					//Processing of operator
					s.Push(Operate((Operator)o, s));
					if(GetLastError()!=CEval.Errors.NoError)
						return 0;
					continue;
				}
			}
			// An empty expression, or "()", leaves no value to return.
			if(s.Count==0)
			{
				SetLastError(Errors.Invalid_Syntax);
				return 0;
			}
			return (double)s.Pop();
		}

		/// <summary>
		/// Evaluation of the expression by reading from string
		/// </summary>
		/// <param name="e">Expression in string</param>
		/// <param name="Calculate">If True, evaluation continues, if False, postfixed is just computed</param>
		/// <returns></returns>
		public double Eval(String e, bool Calculate)
		{
			m_Exp = e;

			String			operand			="";
			SetLastError(Errors.NoError);

			ArrayList		output			=new ArrayList();
			bool			lastPushedNum	=false;
			
			double			dNumber;
			Operator		op;

			foreach (char c in e)
			{
				// Any character that is not a one-character operator is collected into the current
				// token. This means names such as "sin" or variable names are only recognised once
				// the whole token is complete, and they cannot contain operator characters.
				if(IsOperand(c.ToString()))
				{
					if(!lastPushedNum)
					{
						operand="";
						lastPushedNum=true;
					}
					operand+=c.ToString();
				}
				else
				{
					if(lastPushedNum)
					{
						if(operand.Length>0)
						{
							// A collected token that matches an operator name (sin, max, user
							// functions) becomes that operator. Otherwise it is a number if it
							// holds only digits and dots, and a variable name in every other case.
							// A number is read with "." as the decimal point, whatever the culture.
							op=FindOperator(operand);
							if(op.OpString!="nop")
								output.Add(op);
							else
							{
								if(IsNumeric(operand))
								{
									try
									{
										output.Add(Convert.ToDouble(operand, CultureInfo.InvariantCulture));
									}
									catch
									{
										SetLastError(Errors.Invalid_Number);
										return 0;
									}
								}
								else
									output.Add(operand);
							}
						}
						operand="";
						lastPushedNum=false;
					}
					
					operand=c.ToString();
					op=FindOperator(operand);
					// A comma is emitted like any other operator, so a "-" or "|" after it reads as it
					// does after "(". PostFix ends the argument before it there and drops the comma, so
					// "max(2,5)" becomes 2 5 max.
					if(op.OpString!="nop")
						output.Add(op);
					else
					{
						if(IsNumeric(operand))
							output.Add(Convert.ToDouble(operand));
						else
							output.Add(operand);
					}
					operand="";
				}
			}

			if(operand.Length>0)
			{
				//The last item
				if(IsNumeric(operand))
				{
					dNumber=0;
					try
					{
						dNumber=Convert.ToDouble(operand, CultureInfo.InvariantCulture);
					}
					catch
					{
						SetLastError(Errors.Invalid_Number);
						return 0;
					}
					finally
					{
						output.Add(dNumber);
					}
				}
				else
					output.Add(operand);
			}

			// ApplyNegative must run before ApplyAbs, because ApplyAbs repairs the "_" tokens that
			// ApplyNegative produced next to a closing "|".
			if(e.IndexOf("-")>-1)
				ApplyNegative(ref output);
			if(e.IndexOf("|")>-1)
				ApplyAbs(ref output);

			PostFixed.Clear();
			if(!PostFix(output, ref PostFixed))
				return 0;

			//This is important to process user functions
			//to compile the function everytime a new function is added
			if(ProcessuFunc)
				foreach(UserFunction udf in UserFunctions)
				{
					udf.eUser.Eval(udf.FuncBody, false);
					if(udf.eUser.GetLastError()!=CEval.Errors.NoError)
					{
						SetLastError(udf.eUser.GetLastError());
						return 0;
					}
				}
		
			if(Calculate==true)
				return Eval();
			else
				return 0;
		}

		//convert a String expression to Post-Fixed Expression
		bool PostFix(ArrayList ini, ref ArrayList p)
		{
			object		o;
			Stack		s=new Stack();

			// "#" marks the bottom of the stack. Its in-stack priority of 80 is higher than any
			// incoming priority (at most 20), so the popping loop always stops on it.
			s.Push("#");
			foreach(Object i in ini)
			{
				//if not operator -> infix order = post-fixed order
				if(i is double)
				{
					p.Add(i);
					continue;
				}

				if(i is string)
				{
					p.Add(i);
					continue;
				}

				//if operator
				if(i is Operator)
				{
					//if ")" -> pop out from stack with this priority
					//if "," -> the same, but the function's "(" stays on the stack for the next argument
					if(((Operator)i).OpString==")" || ((Operator)i).OpString==",")
					{
						o=s.Pop();
						// If there is no matching "(", the loop drains through the "#" sentinel
						// until the stack is empty, and that failed Pop reports Parenthes_Open.
						while( !(o is Operator) || ((Operator)o).OpString!="(")
						{
							p.Add(o);
							try
							{
								o=s.Pop();
							}
							catch
							{
								SetLastError(Errors.Parenthes_Open);
								return false;
							}
						}
						if(((Operator)i).OpString==",")
							s.Push(o);
						continue;
					}

					//if "]" -> pop out from stack with this priority
					if(((Operator)i).OpString=="]")
					{
						o=s.Pop();
						while( !(o is Operator) || ((Operator)o).OpString!="[")
						{
							p.Add(o);
							try
							{
								o=s.Pop();
							}
							catch
							{
								SetLastError(Errors.Bracket_Open);
								return false;
							}
						}
						//Cast Floating point to integer
						p.Add(new Operator("int", 4, 1, new OperatorDelegate(OperatorInt)));
						continue;
					}


					//if "}" -> pop out from stack with this priority
					if(((Operator)i).OpString=="}")
					{
						o=s.Pop();
						while( !(o is Operator) || ((Operator)o).OpString!="{")
						{
							p.Add(o);
							try
							{
								o=s.Pop();
							}
							catch
							{
								SetLastError(Errors.Abs_Open);
								return false;
							}
						}
						//Apply Absolute Function
						p.Add(new Operator("abs", 4, 1, new OperatorDelegate(OperatorAbs)));
						continue;
					}

					//Any other operator is checked via the braces, and ...
					o=s.Pop();
					// An operator on the stack is moved to the output while its priority number is
					// less than or equal to the incoming one. Because equal priorities also pop,
					// operators chain left to right. For example, "8-3-2" gives 8 3 - 2 - = 3, and
					// "2^3^2" gives (2^3)^2 = 64. The unary "_" is a prefix operator, so like "(" it pops
					// nothing when it arrives: "2^-3" gives 2 3 _ ^.
					while(((Operator)i).OpString!="_" && isp(o)<=icp((Operator)i))
					{
						p.Add(o);
						o=s.Pop();
					}
					s.Push(o);
					s.Push(i);
					continue;
				}
			}
			
			//pop out the remaining operators in stack to the output
			while( !(s.Peek() is string ) || (string)s.Peek()!="#" )
			{
				o=s.Pop();
				p.Add(o);
			}

			return true;
		}

		/// <summary>
		/// Turns a "-" that cannot be a subtraction into the unary "_" (priority 6). That covers a
		/// "-" at the very start, or one that follows any operator except a closing ")", "]", "}"
		/// or "!". For example, "2*-3" becomes 2 * _ 3, while "(1)-3" and "3!-1" keep the binary "-".
		/// </summary>
		void ApplyNegative(ref ArrayList p)
		{
			Object[] arrp=p.ToArray();
			p.Clear();

			if(arrp[0] is Operator && ((Operator)arrp[0]).OpString=="-" )
				p.Add(new Operator("_", 6, 1, new OperatorDelegate(OperatorNeg)));
			else
				p.Add(arrp[0]);

			for(int i=1; i<=arrp.GetUpperBound(0); i++)
			{
				int k=i-1;
				if(arrp[i] is Operator)
					if(((Operator)arrp[i]).OpString=="-" )
					{
						if(arrp[k] is Operator)
						{
							Operator op=((Operator)arrp[k]);
							if(op.OpString!=")" && op.OpString!="]" && op.OpString!="}" && op.OpString!="!")
								p.Add(new Operator("_", 6, 1, new OperatorDelegate(OperatorNeg)));
							else
								p.Add(arrp[i]);
							continue;
						}
						p.Add(arrp[i]);
						continue;
					}
				p.Add(arrp[i]);
			}
		}

		/// <summary>
		/// Decides whether each "|" opens ("{") or closes ("}") an absolute value. It closes after
		/// an operand or after ")", "]", "}" or "!", and opens after any other operator. For
		/// example, "|x|" becomes { x }, and PostFix then appends abs.
		/// </summary>
		void ApplyAbs(ref ArrayList p)
		{
			Object[] arrp=p.ToArray();
			p.Clear();

			if(arrp[0] is Operator && ((Operator)arrp[0]).OpString=="|" )
				p.Add(new Operator("{", 0, 0, null));
			else
				p.Add(arrp[0]);

			for(int i=1; i<=arrp.GetUpperBound(0); i++)
			{
				int k=i-1;
				if(arrp[i] is Operator)
				{
					Operator op=((Operator)arrp[i]);
					if(op.OpString=="|")
					{
						if(arrp[k] is Operator)
						{
							Operator op2=((Operator)arrp[k]);
							if(op2.OpString==")" || op2.OpString=="]" || op2.OpString=="}" || op2.OpString=="!")
							{
								arrp[i]=new Operator("}", 0, 0, null);
								p.Add(arrp[i]);
							}
							else
							{
								arrp[i]=new Operator("{", 0, 0, null);
								p.Add(arrp[i]);
							}
						}
						else
						{
							arrp[i]=new Operator("}", 0, 0, null);
							p.Add(arrp[i]);
						}
					}
					else
						if(op.OpString=="_")
						{
							if(arrp[k] is Operator)
								if(((Operator)arrp[k]).OpString=="}" )
									p.Add(new Operator("-", 20, 2, new OperatorDelegate(OperatorSub)));
								else
									p.Add(arrp[i]);
							else
								p.Add(arrp[i]);
						}
						else
							p.Add(arrp[i]);
				}
				else
					p.Add(arrp[i]);
			}
		}


		//internal storage of all errors
		public enum Errors:int
		{
			NoError=0, Parenthes_Open, Parenthes_Close, 
			Bracket_Open, Bracket_Close,
			Abs_Open, Abs_Close, 
			Variable_NotDefined, Division_ByZero, 
			Sqrt_BelowZero, Log_BelowZero, Invalid_Number, Invalid_Syntax,
			NotInBound
		};
		Errors eLastError;

		/// <summary>
		/// Error Handler
		/// </summary>
		/// <returns>the last error</returns>
		public Errors GetLastError()
		{
			return eLastError;
		}

		/// <summary>
		/// sets the error number
		/// </summary>
		/// <param name="le">input error number</param>
		public void SetLastError(Errors le)
		{
			eLastError=le;
		}

		/// <summary>
		/// Accepts only the digits 0 to 9 and '.'. Signs and exponents are not part of a number,
		/// because "-" is handled as an operator.
		/// </summary>
		bool IsNumeric(string e)
		{
			for(int i=0; i<e.Length; i++)
			{
				int a=e[i]-'0';
				if(a<0 || a>9)
					if(e[i]!='.')
						return false;
			}
			return true;
		}

		#region UserDefined Functions
		/// <summary>
		/// Internal storage for User functions
		/// </summary>
		static ArrayList UserFunctions=new ArrayList();
		struct UserFunction
		{
			public string FuncName;
			public string FuncBody;
			public string[] FuncParams;
			public CEval eUser;
			public UserFunction(string fName, string fBody, string[] fParams)
			{
				FuncName=fName;
				FuncBody=fBody;
				FuncParams=fParams;
				// The function body gets its own evaluator, created without user-function
				// processing, so it holds its own parameter variables and its own postfix form.
				eUser=new CEval(false);
			}

		};

		/// <summary>
		/// Introduces a new function which can be used in the expressions
		/// </summary>
		/// <param name="fName">Function Name</param>
		/// <param name="fBody">Function Body</param>
		/// <param name="vNames">List of parameter names</param>
		/// <returns></returns>
		public bool AddUserFunction(string fName, string fBody, params string[] vNames)
		{
			//Introduce a new operator, so that it can be used in expressions
			OperatorsValue.Add(new Operator(fName, vNames.Length));

			UserFunction newF=new UserFunction(fName, fBody, vNames);

			//Adds the parameters as variables to the evaluator of the function
			foreach(string vName in vNames)
				newF.eUser.VarList[vName]=0d;

			//Add to list of User functions to the CEval function
			UserFunctions.Add(newF);

			return true;
		}

		/// <summary>
		/// Remove the user defined function from the list
		/// </summary>
		/// <param name="fName">User defined function name</param>
		/// <returns></returns>
		public bool RemoveUserFunction(string fName)
		{
			for(int i=0; i<UserFunctions.Count; i++)
			{
				
				if(fName==((UserFunction)UserFunctions[i]).FuncName)
				{
					UserFunctions.RemoveAt(i);
					for(int j=0; j<OperatorsValue.Count; j++)
						if(fName==((Operator)OperatorsValue[j]).OpString)
						{
							OperatorsValue.RemoveAt(j);
							return true;
						}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets an arraylist of all the current user Function definitions.
		/// </summary>
		/// <returns></returns>
		public ArrayList GetUserFunctions()
		{
			ArrayList tstr=new ArrayList(UserFunctions.Count);
			foreach(UserFunction uFuncs in UserFunctions)
			{
				string d="";
				d+=uFuncs.FuncName;
				d+="(";
				foreach(string Fp in uFuncs.FuncParams)
				{
					d+=Fp;
					d+=",";
				}
				// Removes the trailing comma after the last parameter, if there is one, giving for
				// example "TestMul(x,y)=x*y".
				if(uFuncs.FuncParams.Length>0)
					d=d.Substring(0, d.Length-1);
				d+=")=";
				d+=uFuncs.FuncBody;
				tstr.Add(d);
			}
			return tstr;
		}
		#endregion

		/// <summary>
		/// Constructor of the class
		/// </summary>
		public CEval(bool puFunc)
		{
			ProcessuFunc=puFunc;

			//Some default constants
			VarList.Add("pi",Math.Atan(1)*4);
			VarList.Add("e",Math.E);

			//STRUCTURE: NEW("operator", priority, No. of operandi, delegate)
			//a lower priority number means the operator binds stronger
			//NOTE: No. of operands for delegates >1 , must be poped in 
			//reverse order for correct operation

			if(OperatorsValue.Count==0)
			{	
				OperatorsValue.Add(new Operator("+",20, 2, new OperatorDelegate(OperatorSum)));
				OperatorsValue.Add(new Operator("-",20, 2, new OperatorDelegate(OperatorSub)));
				OperatorsValue.Add(new Operator("*",10, 2, new OperatorDelegate(OperatorMul)));
				OperatorsValue.Add(new Operator("/",10, 2, new OperatorDelegate(OperatorDiv)));
				OperatorsValue.Add(new Operator("^",5, 2, new OperatorDelegate(OperatorPow)));
				OperatorsValue.Add(new Operator("_",6, 1, new OperatorDelegate(OperatorNeg)));
				OperatorsValue.Add(new Operator("max",4, 2, new OperatorDelegate(OperatorMax)));
				OperatorsValue.Add(new Operator("min",4, 2, new OperatorDelegate(OperatorMin)));
				OperatorsValue.Add(new Operator("(",0, 0, null));
				OperatorsValue.Add(new Operator(",",0, 0, null));
				OperatorsValue.Add(new Operator(")",0, 0, null));
				OperatorsValue.Add(new Operator("[",0, 0, null));
				OperatorsValue.Add(new Operator("]",0, 0, null));
				OperatorsValue.Add(new Operator("{",0, 0, null));
				OperatorsValue.Add(new Operator("}",0, 0, null));
				OperatorsValue.Add(new Operator("|",0, 0, null));
				OperatorsValue.Add(new Operator("abs",4, 1, new OperatorDelegate(OperatorAbs)));
				OperatorsValue.Add(new Operator("sin",4, 1, new OperatorDelegate(OperatorSin)));
				OperatorsValue.Add(new Operator("cos",4, 1, new OperatorDelegate(OperatorCos)));
				OperatorsValue.Add(new Operator("tan",4, 1, new OperatorDelegate(OperatorTan)));
				OperatorsValue.Add(new Operator("sqr",4, 1, new OperatorDelegate(OperatorSqr)));
				OperatorsValue.Add(new Operator("log",4, 1, new OperatorDelegate(OperatorLog)));
				OperatorsValue.Add(new Operator("ln",4, 1, new OperatorDelegate(OperatorLn)));
				OperatorsValue.Add(new Operator("fact",4, 1, new OperatorDelegate(OperatorFact)));
				OperatorsValue.Add(new Operator("!",3, 1, new OperatorDelegate(OperatorFact)));
				OperatorsValue.Add(new Operator("atan",4, 1, new OperatorDelegate(OperatorATan)));
				OperatorsValue.Add(new Operator("\\",15, 2, new OperatorDelegate(OperatorIntDiv)));
				OperatorsValue.Add(new Operator("%",15, 2, new OperatorDelegate(OperatorMod)));
				OperatorsValue.Add(new Operator("sinh",4, 1, new OperatorDelegate(OperatorSinh)));
				OperatorsValue.Add(new Operator("cosh",4, 1, new OperatorDelegate(OperatorCosh)));
				OperatorsValue.Add(new Operator("tanh",4, 1, new OperatorDelegate(OperatorTanh)));
				OperatorsValue.Add(new Operator("asinh",4, 1, new OperatorDelegate(OperatorASinh)));
				OperatorsValue.Add(new Operator("acosh",4, 1, new OperatorDelegate(OperatorACosh)));
				OperatorsValue.Add(new Operator("atanh",4, 1, new OperatorDelegate(OperatorATanh)));
				OperatorsValue.Add(new Operator("exp",4, 1, new OperatorDelegate(OperatorExp)));
				OperatorsValue.Add(new Operator("int",4, 1, new OperatorDelegate(OperatorInt)));
				OperatorsValue.Add(new Operator("sgn",4, 1, new OperatorDelegate(OperatorSgn)));
				OperatorsValue.Add(new Operator("asin",4, 1, new OperatorDelegate(OperatorASin)));
				OperatorsValue.Add(new Operator("acos",4, 1, new OperatorDelegate(OperatorACos)));
			}
		}

		/// <summary>
		/// One table entry per operator. OpPos is the priority, where a lower number binds more
		/// tightly. NoOperands is how many values are popped from the evaluation stack.
		/// </summary>
		struct Operator
		{
			//structure
			public string		OpString;
			public int			OpPos;
			public int			NoOperands;
			public				OperatorDelegate DelegateFunction;

			public Operator(string tOpString, int tOpPos, int tNoOperands, OperatorDelegate tDFunction)
			{
				OpString=tOpString;
				OpPos=tOpPos;
				NoOperands=tNoOperands;
				DelegateFunction=tDFunction;
				UserDefined=false;
			}

			/// <summary>
			/// Builds the entry for a user function. It has no delegate, so Operate finds it by
			/// name in UserFunctions. Its priority of 4 matches the built-in functions, so it binds
			/// like sin or max.
			/// </summary>
			public Operator(string tOpString, int tNoOperands)
			{
				OpString=tOpString;
				OpPos=4;
				NoOperands=tNoOperands;
				DelegateFunction=null;
			
				UserDefined=true;
			}

			public bool UserDefined;
		};

		/// <summary>
		/// Operate is an general function which takes the first Operator and a stack
		/// It depends on the information about the operator to pop required number of
		/// operands from stack and then do an operation on them
		/// It also works for user defined function on the same stack basis
		/// </summary>
		/// <param name="op"></param>
		/// <param name="stk"></param>
		/// <returns></returns>
		double Operate(Operator op, Stack stk)
		{
			// An opening bracket still present in the postfix list had no closing partner. It is
			// reported only when the expression is evaluated.
			if(op.DelegateFunction==null)
				switch(op.OpString)
				{
					case "(":
					SetLastError(Errors.Parenthes_Close);
					return 0;

					case "[":
					SetLastError(Errors.Bracket_Close);
					return 0;

					case "{":
					SetLastError(Errors.Abs_Close);
					return 0;
				}
			//do user defined functions here
			if(op.UserDefined)
				foreach(UserFunction udf in UserFunctions)
				{
					//find user defined function by name
					if(udf.FuncName==op.OpString)
					{
						//copy items to the variables
						try
						{
							foreach(string v in new RenleZa.Iterators.IterReverse(udf.FuncParams))
								udf.eUser.VarList[v]=(double)stk.Pop();
						}
						catch
						{
							SetLastError(Errors.Invalid_Syntax);
							return 0;
						}

						// The function body was compiled into eUser by Eval(string) on an instance
						// created with user functions enabled. Evaluating it here reuses that
						// postfix form with the new parameter values, and its error becomes the caller's.
						double result=udf.eUser.Eval();
						SetLastError(udf.eUser.GetLastError());
						return result;
					}
				}

			// Operands come off the stack in reverse order, so operand[0] is the right-hand value.
			// The binary delegates therefore compute operand[1] op operand[0]; for example, 7-2
			// arrives as {2, 7}.
			double[] operand=new double[op.NoOperands];
			try
			{
				for(int o=0; o<op.NoOperands; o++)
					operand[o]=(double)stk.Pop();
			}
			catch
			{
				SetLastError(Errors.Invalid_Syntax);
				return 0;
			}

			Errors NewError=Errors.NoError;
			double OpRes=op.DelegateFunction(operand, ref NewError);
			SetLastError(NewError);

			return OpRes;
		}

		#region EvaluationEssentions
		//This is a "compiled" version of Operator Structures
		//Every operator must have the following information :
		// OpString : operator string
		// OpPos : priority of the operator ICP or ISP
		// NoOperands : How many operands will the operator have
		// DelegateFunction : a function for main operations
		// if DelegateFunction, operands will be pushed on the stack and poped
		// one by one, and also the result will be pushed on the stack
		static ArrayList OperatorsValue=new ArrayList();

		bool IsOperand(string o)
		{
			if(FindOperator(o).OpString!="nop")
				return false;
			else
				return true;
		}

		Operator FindOperator(string o)
		{
			foreach(Operator op in OperatorsValue)
				if(op.OpString==o)
					return op;
			return new Operator("nop", 0, 0, null);
		}

		int icp(Operator o)	//incoming priority
		{ 
			return o.OpPos; 
		} 

		int isp(Object o) //in-stack priority
		{ 
			// Only the "#" sentinel is ever pushed as a string here. Variable names go straight to
			// the output.
			if (o is string )
			{
				if((string)o=="#")          
					return 80; 
				else 
					return -1; 
			}
			if (o is Operator)
			{
				Operator op = (Operator)o;
				switch(op.OpString)
				{ 
					// Opening brackets sit at priority 80 once stacked, so no incoming operator
					// pops them. Only the matching closing bracket removes them.
					case "(": 
					case "[":
					case "{":
					return 80; 

					default: 
					return op.OpPos;
				} 
			}
			return 0;
		} 
		#endregion

		#region Delegate Operators Implementation
		//Stack Operator Processing Section,
		//This section only contains the pre-programmed operators delegates
		delegate double OperatorDelegate(double[] operand, ref Errors lE);
		double OperatorSum(double[] operand, ref Errors lE)
		{
			return operand[1]+operand[0];
		}

		double OperatorSub(double[] operand, ref Errors lE)
		{
			return operand[1]-operand[0];
		}

		double OperatorMul(double[] operand, ref Errors lE)
		{
			return operand[1]*operand[0];
		}

		double OperatorDiv(double[] operand, ref Errors lE)
		{
			if(operand[0]==0)
			{
				lE=Errors.Division_ByZero;
				return 0;
			}
			else
				return operand[1]/operand[0];
		}

		double OperatorPow(double[] operand, ref Errors lE)
		{
			return Math.Pow(operand[1],operand[0]);
		}
		double OperatorNeg(double[] operand, ref Errors lE)
		{
			return -operand[0];
		}
		double OperatorAbs(double[] operand, ref Errors lE)
		{
			return Math.Abs(operand[0]);
		}

		double OperatorSin(double[] operand, ref Errors lE)
		{
			return Math.Sin(operand[0]);
		}
		
		double OperatorCos(double[] operand, ref Errors lE)
		{
			return Math.Cos(operand[0]);
		}
		double OperatorTan(double[] operand, ref Errors lE)
		{
			return Math.Tan(operand[0]);
		}
		double OperatorSqr(double[] operand, ref Errors lE)
		{
			if(operand[0]<0)
			{
				lE=Errors.Sqrt_BelowZero;
				return 0;
			}
			else
				return Math.Sqrt(operand[0]);
		}
		double OperatorLog(double[] operand, ref Errors lE)
		{
			if(operand[0]<0)
			{
				lE=Errors.Log_BelowZero;
				return 0;
			}
			else
				return Math.Log10(operand[0]);
		}
		double OperatorLn(double[] operand, ref Errors lE)
		{
			if(operand[0]<0)
			{
				lE=Errors.Log_BelowZero;
				return 0;
			}
			else
				return Math.Log(operand[0]);
		}
		double OperatorFact(double[] operand, ref Errors lE)
		{
			// The operand is truncated toward zero before the factorial is taken, so 4.9! gives
			// 24. Any value below 2 gives 1, and results stay within long only up to 20!.
			return Fact((long)operand[0]);
		}
		double OperatorATan(double[] operand, ref Errors lE)
		{
			return Math.Atan(operand[0]);
		}
		double OperatorIntDiv(double[] operand, ref Errors lE)
		{
			if(operand[0]==0)
			{
				lE=Errors.Division_ByZero;
				return 0;
			}
			else
				return (long)(operand[1]/operand[0]);
		}
		double OperatorMod(double[] operand, ref Errors lE)
		{
			// The result takes the sign of the dividend: -7%3 gives -1.
			return operand[1]%operand[0];
		}
		double OperatorSinh(double[] operand, ref Errors lE)
		{
			return Math.Sinh(operand[0]);
		}
		double OperatorCosh(double[] operand, ref Errors lE)
		{
			return Math.Cosh(operand[0]);
		}
		double OperatorTanh(double[] operand, ref Errors lE)
		{
			return Math.Tanh(operand[0]);
		}
		double OperatorExp(double[] operand, ref Errors lE)
		{
			return Math.Exp(operand[0]);
		}
		double OperatorInt(double[] operand, ref Errors lE)
		{
			return (long)operand[0];
		}
		double OperatorSgn(double[] operand, ref Errors lE)
		{
			// Math.Sign returns -1, 0 or 1.
			return Math.Sign(operand[0]);
		}
		double OperatorASin(double[] operand, ref Errors lE)
		{
			if(operand[0]<-1 || operand[0]>1)
			{
				lE=Errors.NotInBound;
				return 0;
			}
			return Math.Asin(operand[0]);
		}
		double OperatorACos(double[] operand, ref Errors lE)
		{
			if(operand[0]<-1 || operand[0]>1)
			{
				lE=Errors.NotInBound;
				return 0;
			}
			return Math.Acos(operand[0]);
		}
		double OperatorATanh(double[] operand, ref Errors lE)
		{
			if(operand[0]<-1 || operand[0]>1)
			{
				lE=Errors.NotInBound;
				return 0;
			}
			return ATanh(operand[0]);
		}
		double OperatorASinh(double[] operand, ref Errors lE)
		{
			return ASinh(operand[0]);
		}
		double OperatorACosh(double[] operand, ref Errors lE)
		{
			if(operand[0]<1)
			{
				lE=Errors.NotInBound;
				return 0;
			}
			return ACosh(operand[0]);
		}
		double OperatorMax(double[] operand, ref Errors lE)
		{
			return Math.Max(operand[0], operand[1]);
		}
		double OperatorMin(double[] operand, ref Errors lE)
		{
			return Math.Min(operand[0], operand[1]);
		}
		#endregion

		#region Math functions which canot be obtained from class=Math
		/// <summary>
		/// Returns Factorial
		/// </summary>
		/// <param name="x">input</param>
		/// <returns>factorial long integer</returns>
		long Fact(long x)
		{
			long r=1;
			for(int i=2; i<=x; i++)
				r=r*i;
			return r;
		}

		/// <summary>
		/// Returns Inverse Hyperbolic tan
		/// </summary>
		/// <param name="x">value</param>
		/// <returns>inverse Hyperbolic tan</returns>
		double ATanh(double x)
		{
			return 0.5*Math.Log((1+x)/(1-x));
		}

		/// <summary>
		/// Returns Inverse Hyperbolic sin
		/// </summary>
		/// <param name="x">value</param>
		/// <returns>inverse Hyperbolic sin</returns>
		double ASinh(double x)
		{
			return Math.Log(x+Math.Sqrt(x*x+1));
		}

		/// <summary>
		/// Returns Inverse Hyperbolic Cos
		/// </summary>
		/// <param name="x">value</param>
		/// <returns>inverse Hyperbolic Cos</returns>
		double ACosh(double x)
		{
			return Math.Log(x+Math.Sqrt(x*x-1));
		}
		#endregion
	}
}

namespace RenleZa.Iterators {
	#region "IterIsolate and IterIsolateEnumerator"
	/// <summary>
	/// Enumerates a snapshot of the source sequence, so the source can change while a loop over
	/// this object is still running.
	/// </summary>
	internal class IterIsolate : System.Collections.IEnumerable {
		#region "Constructor"
		public IterIsolate(System.Collections.IEnumerable enumerable) {
			this.enumerable = enumerable;
		}
		#endregion // "Constructor"

		#region "Public Methods"
		public System.Collections.IEnumerator GetEnumerator() {
			return new IterIsolateEnumerator(enumerable.GetEnumerator());
		}
		#endregion // "Public Methods"

		#region "protected variables"
		protected System.Collections.IEnumerable enumerable;
		#endregion // "protected variables"

		#region "Nested Classes"
		internal class IterIsolateEnumerator : System.Collections.IEnumerator {
			#region "Constructors"
			internal IterIsolateEnumerator(System.Collections.IEnumerator enumerator) {
				IterIsolateEnumerator enumeratorIsolate = enumerator as IterIsolateEnumerator;
				// When the source is itself an isolated enumerator, its snapshot list is shared
				// instead of being copied again.
				if (enumeratorIsolate != null) {
					this.items = enumeratorIsolate.items;
				} else {
					this.items = new System.Collections.ArrayList();
					while (enumerator.MoveNext()) {
						this.items.Add(enumerator.Current);
					}

					// dispose the original enumerator now that we have
					//  copied the items to our array
					System.IDisposable disp = enumerator as System.IDisposable;
					if (disp != null) {
						disp.Dispose();
					}
				}

				this.currentItem = -1;
			}
			#endregion // "Constructors"

			#region "Public Methods"
			public void Reset() {
				this.currentItem = -1;
			}
			public bool MoveNext() {
				this.currentItem++;
				if (this.currentItem == this.items.Count) {
					// signal the end of items
					return false;
				} else {
					return true;
				}
			}
			#endregion // "Public Methods"

			#region "Public Properties"
			public object Current {
				get {
					return this.items[this.currentItem];
				}
			}
			#endregion // "Public Properties"

			#region "protected members"
			protected System.Collections.ArrayList items;
			protected int currentItem;
			#endregion // "protected members"
		}
		#endregion // "Nested Classes"
	}
	#endregion // "IterIsolate and IterIsolateEnumerator"

	#region "IterReverse and IterReverseEnumerator"
	internal class IterReverse : IterIsolate, System.Collections.IEnumerable {
		#region "constructor"
		public IterReverse(System.Collections.IEnumerable enumerable) : base(enumerable) {}
		#endregion // "constructor"

		#region "public methods
		/// <summary>
		/// This method hides the base version instead of overriding it. A foreach over a variable
		/// typed IterReverse therefore runs in reverse, but a foreach through an IEnumerable
		/// reference runs forward.
		/// </summary>
		new public System.Collections.IEnumerator GetEnumerator() {
			return new IterReverseEnumerator(enumerable.GetEnumerator());
		}
		#endregion // "public methods"

		#region "Nested Classes"
		internal class IterReverseEnumerator : IterIsolateEnumerator, System.Collections.IEnumerator {
			internal IterReverseEnumerator(System.Collections.IEnumerator enumerator) : base(enumerator) {
				// Starts one past the last item, so that the first MoveNext lands on index
				// Count-1.
				this.currentItem = items.Count;
			}

			new public void Reset() {
				this.currentItem = items.Count;
			}
			new public bool MoveNext() {
				this.currentItem--;
				if (this.currentItem < 0) {
					// signal the end of items
					return false;
				} else {
					return true;
				}
			}
		}
		#endregion // "Nested Classes"
	}
	#endregion // "IterReverse and IterReverseEnumerator"
}
