using System;
using System.Reflection;
using System.Reflection.Emit;

namespace A
{
	internal sealed class UFO
	{
		/// <summary>
		/// Builds delegates that run a constructor on existing storage through call rather than
		/// newobj, which is how a struct already in place is initialised.
		/// </summary>
		public static void BI(int typeToken, int constructorToken, int ownerTypeToken)
		{
			try
			{
				Type typeFromHandle = Type.GetTypeFromHandle(UFO.OwnModule.ResolveTypeHandle(typeToken));
				object resolved = (ownerTypeToken == 16777215) ? MethodBase.GetMethodFromHandle(UFO.OwnModule.ResolveMethodHandle(constructorToken)) : MethodBase.GetMethodFromHandle(UFO.OwnModule.ResolveMethodHandle(constructorToken), UFO.OwnModule.ResolveTypeHandle(ownerTypeToken));
				ConstructorInfo constructorInfo = (ConstructorInfo)resolved;
				foreach (FieldInfo fieldInfo in typeFromHandle.GetFields(BindingFlags.GetField | BindingFlags.Static | BindingFlags.NonPublic))
				{
					try
					{
						ParameterInfo[] parameters = constructorInfo.GetParameters();
						// The extra first parameter is a reference to the instance being
						// initialised. For example, a one-argument constructor gives a delegate of
						// (ref T, arg).
						int parameterCount = parameters.Length + 1;
						Type[] parameterTypes = new Type[parameterCount];
						parameterTypes[0] = constructorInfo.DeclaringType.MakeByRefType();
						for (int i = 1; i < parameterCount; i++)
						{
							parameterTypes[i] = parameters[i - 1].ParameterType;
						}
						// The return type is null because an in-place constructor call leaves
						// nothing on the stack.
						DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, null, parameterTypes, typeFromHandle, true);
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
						ilgenerator.Emit(OpCodes.Call, constructorInfo);
						ilgenerator.Emit(OpCodes.Ret);
						// Failures for one field are swallowed, so the remaining fields are still
						// processed.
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
