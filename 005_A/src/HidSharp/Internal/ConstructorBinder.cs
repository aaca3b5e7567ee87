using System;
using System.Reflection;
using System.Reflection.Emit;

namespace HidSharp.Internal
{
    /// <summary>
    /// Fills static delegate fields on a given type with dynamic methods that invoke a constructor
    /// resolved from metadata tokens in this assembly's first module.
    /// </summary>
    sealed class ConstructorBinder
    {
        static readonly ModuleHandle _Module;

        static ConstructorBinder()
        {
            _Module = Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
        }

        public static void Bind(int delegateTypeToken, int constructorToken, int declaringTypeToken)
        {
            Type delegateType = Type.GetTypeFromHandle(_Module.ResolveTypeHandle(delegateTypeToken));
            MethodBase method;
            // This token value means no declaring type is supplied, so the method is resolved from
            // its own handle alone.
            if (declaringTypeToken == 16777215)
            {
                method = MethodBase.GetMethodFromHandle(_Module.ResolveMethodHandle(constructorToken));
            }
            else
            {
                method = MethodBase.GetMethodFromHandle(_Module.ResolveMethodHandle(constructorToken), _Module.ResolveTypeHandle(declaringTypeToken));
            }
            ConstructorInfo constructor = (ConstructorInfo)method;

            // Each static non-public field of the delegate type receives its own generated
            // delegate; a field whose delegate cannot be built is left unchanged because the
            // exception is swallowed.
            foreach (FieldInfo field in delegateType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField))
            {
                try
                {
                    ParameterInfo[] parameters = constructor.GetParameters();
                    int count = parameters.Length + 1;
                    Type[] types = new Type[count];
                    // The first parameter is the instance passed by reference, so calling the
                    // constructor initializes that storage in place rather than allocating a new
                    // object.
                    types[0] = constructor.DeclaringType.MakeByRefType();
                    for (int i = 1; i < count; i++)
                    {
                        types[i] = parameters[i - 1].ParameterType;
                    }
                    DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, null, types, delegateType, true);

                    ILGenerator il = dynamicMethod.GetILGenerator();
                    if (count > 0) { il.Emit(OpCodes.Ldarg_0); }
                    if (count > 1) { il.Emit(OpCodes.Ldarg_1); }
                    if (count > 2) { il.Emit(OpCodes.Ldarg_2); }
                    if (count > 3) { il.Emit(OpCodes.Ldarg_3); }
                    if (count > 4)
                    {
                        // Arguments past the fourth use Ldarg_S, whose operand is a byte, so at
                        // most 255 parameters can be forwarded.
                        for (int i = 4; i < count; i++) { il.Emit(OpCodes.Ldarg_S, (byte)i); }
                    }
                    il.Emit(OpCodes.Call, constructor);
                    il.Emit(OpCodes.Ret);

                    Delegate bound = dynamicMethod.CreateDelegate(delegateType);
                    field.SetValue(null, bound);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
