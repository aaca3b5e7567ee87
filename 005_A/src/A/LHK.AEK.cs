using System;
using System.Reflection.Emit;
using System.Reflection;

namespace A
{
    /// <summary>
    /// Builds delegates at run time from metadata tokens of this module and stores them in static
    /// fields of the delegate type.
    /// </summary>
    internal sealed class AEK
    {
        static readonly ModuleHandle moduleHandle;

        /// <summary>
        /// All tokens passed to DL are resolved against the first module of the executing assembly,
        /// captured here once.
        /// </summary>
        static AEK()
        {
            if (typeof(MulticastDelegate) != null)
            {
                moduleHandle = Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
            }
        }

        /// <summary>
        /// Each field gets a delegate that calls the given constructor with a by-ref first argument
        /// followed by the constructor's own parameters.
        /// </summary>
        public static void DL(int typeToken, int constructorToken, int declaringTypeToken)
        {
            Type delegateType;
            ConstructorInfo constructor;

            try
            {
                delegateType = Type.GetTypeFromHandle(moduleHandle.ResolveTypeHandle(typeToken));

                // 0xffffff means no declaring type, so the constructor is resolved from its own
                // handle alone. Any other value supplies the generic declaring type context.
                if (declaringTypeToken == 0xffffff)
                {
                    constructor = (ConstructorInfo)MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(constructorToken));
                }
                else
                {
                    constructor = (ConstructorInfo)MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(constructorToken), moduleHandle.ResolveTypeHandle(declaringTypeToken));
                }
            }
            catch (Exception)
            {
                // Resolution failures propagate to the caller; only delegate creation per field is
                // swallowed below.
                throw;
            }

            // Every static non-public field of the delegate type receives its own delegate built
            // from the same constructor.
            foreach (FieldInfo field in delegateType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField))
            {
                try
                {
                    var parameters = constructor.GetParameters();
                    // One extra slot for the by-ref instance argument. A constructor with 2
                    // parameters gives 3 arguments.
                    int argumentCount = parameters.Length + 1;
                    Type[] argumentTypes = new Type[argumentCount];

                    // The first argument is a reference to the constructor's declaring type. The remaining
                    // args are the constructor params.

                    argumentTypes[0] = constructor.DeclaringType.MakeByRefType();
                    for (int i = 1; i < argumentCount; i++)
                    {
                        argumentTypes[i] = parameters[i - 1].ParameterType;
                    }

                    // The dynamic method is owned by the delegate type and skips visibility
                    // checks, so it can call non-public constructors.
                    DynamicMethod method = new DynamicMethod(string.Empty, null, argumentTypes, delegateType, true);
                    ILGenerator il = method.GetILGenerator();

                    // The first four arguments have short opcodes; the rest are loaded by index
                    // with Ldarg_S.
                    if (argumentCount > 0)
                    {
                        il.Emit(OpCodes.Ldarg_0);
                    }
                    if (argumentCount > 1)
                    {
                        il.Emit(OpCodes.Ldarg_1);
                    }
                    if (argumentCount > 2)
                    {
                        il.Emit(OpCodes.Ldarg_2);
                    }
                    if (argumentCount > 3)
                    {
                        il.Emit(OpCodes.Ldarg_3);
                    }
                    if (argumentCount > 4)
                    {
                        for (int argIndex = 4; argIndex < argumentCount; argIndex++)
                        {
                            il.Emit(OpCodes.Ldarg_S, argIndex);
                        }
                    }

                    // Calling (not newobj) the constructor runs it on the storage passed in by
                    // reference.
                    il.Emit(OpCodes.Call, constructor);

                    il.Emit(OpCodes.Ret);

                    Delegate created = method.CreateDelegate(delegateType);
                    field.SetValue(null, created);
                }
                catch (Exception)
                {
                    // If creating the delegate fails, leave the field unset.
                }
            }
        }
    }
}
