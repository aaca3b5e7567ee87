using System;
using System.Reflection;
using System.Reflection.Emit;

namespace A
{
	internal sealed class KAO
	{
		/// <summary>
		/// Resolves a method by metadata token and stores a delegate to it in every static
		/// non-public field of the type named by typeToken. An ownerTypeToken of 16777215 means the
		/// method is resolved without a generic owner type.
		/// </summary>
		public static void KI(int typeToken, int methodToken, int ownerTypeToken)
		{
			try
			{
				Type typeFromHandle = Type.GetTypeFromHandle(KAO.OwnModule.ResolveTypeHandle(typeToken));
				object resolved = (ownerTypeToken == 16777215) ? MethodBase.GetMethodFromHandle(KAO.OwnModule.ResolveMethodHandle(methodToken)) : MethodBase.GetMethodFromHandle(KAO.OwnModule.ResolveMethodHandle(methodToken), KAO.OwnModule.ResolveTypeHandle(ownerTypeToken));
				MethodInfo methodInfo = (MethodInfo)resolved;
				foreach (FieldInfo fieldInfo in typeFromHandle.GetFields(BindingFlags.GetField | BindingFlags.Static | BindingFlags.NonPublic))
				{
					try
					{
						Delegate proxy;
						// A static method can be bound directly. An instance method needs a thunk
						// that takes the receiver as its first argument.
						if (methodInfo.IsStatic)
						{
							proxy = Delegate.CreateDelegate(fieldInfo.FieldType, methodInfo);
						}
						else
						{
							ParameterInfo[] parameters = methodInfo.GetParameters();
							int parameterCount = parameters.Length + 1;
							Type[] parameterTypes = new Type[parameterCount];
							// A value-type receiver is passed by reference so that the call works
							// on the caller's struct and not on a boxed copy.
							if (methodInfo.DeclaringType.IsValueType)
							{
								parameterTypes[0] = methodInfo.DeclaringType.MakeByRefType();
							}
							else
							{
								parameterTypes[0] = typeof(object);
							}
							for (int i = 1; i < parameterCount; i++)
							{
								parameterTypes[i] = parameters[i - 1].ParameterType;
							}
							DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, methodInfo.ReturnType, parameterTypes, typeFromHandle, true);
							ILGenerator ilgenerator = dynamicMethod.GetILGenerator();
							ilgenerator.Emit(OpCodes.Ldarg_0);
							if (parameterCount > 1)
							{
								ilgenerator.Emit(OpCodes.Ldarg_1);
							}
							if (parameterCount > 2)
							{
								ilgenerator.Emit(OpCodes.Ldarg_2);
							}
							if (parameterCount > 3)
							{
								ilgenerator.Emit(OpCodes.Ldarg_3);
							}
							if (parameterCount > 4)
							{
								for (int j = 4; j < parameterCount; j++)
								{
									ilgenerator.Emit(OpCodes.Ldarg_S, (byte)j);
								}
							}
							// The call opcode is chosen by the field's accessibility and not by
							// the method, so a field marked protected-internal gets a virtual
							// dispatch.
							ilgenerator.Emit(fieldInfo.IsFamilyOrAssembly ? OpCodes.Callvirt : OpCodes.Call, methodInfo);
							ilgenerator.Emit(OpCodes.Ret);
							proxy = dynamicMethod.CreateDelegate(typeFromHandle);
						}
						// A field whose delegate type does not match throws, and the error is
						// swallowed, so that field stays null.
						fieldInfo.SetValue(null, proxy);
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		private static readonly ModuleHandle OwnModule = Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
	}
}
