using System;
using System.Reflection;
using System.Reflection.Emit;

namespace A
{
	internal sealed class EAO
	{
		/// <summary>
		/// Fills every static non-public field of the type with a delegate that calls the
		/// constructor through newobj and returns the new instance.
		/// </summary>
		public static void BI(int typeToken, int constructorToken, int ownerTypeToken)
		{
			try
			{
				Type typeFromHandle = Type.GetTypeFromHandle(EAO.OwnModule.ResolveTypeHandle(typeToken));
				object resolved = (ownerTypeToken == 16777215) ? MethodBase.GetMethodFromHandle(EAO.OwnModule.ResolveMethodHandle(constructorToken)) : MethodBase.GetMethodFromHandle(EAO.OwnModule.ResolveMethodHandle(constructorToken), EAO.OwnModule.ResolveTypeHandle(ownerTypeToken));
				ConstructorInfo constructorInfo = (ConstructorInfo)resolved;
				foreach (FieldInfo fieldInfo in typeFromHandle.GetFields(BindingFlags.GetField | BindingFlags.Static | BindingFlags.NonPublic))
				{
					try
					{
						ParameterInfo[] parameters = constructorInfo.GetParameters();
						// The delegate takes exactly the constructor's parameters in order. For
						// example, a two-argument constructor emits ldarg.0 and ldarg.1, then
						// newobj.
						int parameterCount = parameters.Length;
						Type[] parameterTypes = new Type[parameterCount];
						for (int i = 0; i < parameterCount; i++)
						{
							parameterTypes[i] = parameters[i].ParameterType;
						}
						// The dynamic method is attached to typeFromHandle with visibility checks
						// skipped, so non-public constructors can be reached.
						DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, constructorInfo.DeclaringType, parameterTypes, typeFromHandle, true);
						ILGenerator ilgenerator = dynamicMethod.GetILGenerator();
						if (parameterCount > 0)
						{
							ilgenerator.Emit(OpCodes.Ldarg_0);
						}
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
						ilgenerator.Emit(OpCodes.Newobj, constructorInfo);
						ilgenerator.Emit(OpCodes.Ret);
						// A field whose delegate signature does not fit makes CreateDelegate or
						// SetValue throw, and that field is silently left unset.
						Delegate proxy = dynamicMethod.CreateDelegate(typeFromHandle);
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
