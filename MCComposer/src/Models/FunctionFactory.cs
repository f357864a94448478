/*
 * Maps an EFunctionType value to a new composer function and returns it through the common
 * IComposerFunction interface. Each new function gets the caller's change-notification delegate.
 * Only the types whose constructors take it also get the motion controller.
 */
namespace MCComposer.Models
{
    public static class FunctionFactory
    {
        #region publicMethods
        public static IComposerFunction Create(
            EFunctionType type, 
            OnChangedValuesDelegate valuesDelegate,
            MCManager.Models.MotionController mc)
        {
            // Each case passes the caller's delegate through unchanged, so every function built
            // here reports changes to the same owner.
            switch (type)
            {
                case EFunctionType.Oscillation:
                    return new OscillationFunction(valuesDelegate, mc);
                case EFunctionType.Force:
                    return new ForceFunction(valuesDelegate, mc);
                case EFunctionType.GetVariable:
                    return new GetVariableFunction(valuesDelegate, mc);
                case EFunctionType.Homing:
                    return new HomingFunction(valuesDelegate, mc);
                case EFunctionType.If:
                    return new IfFunction(valuesDelegate, mc);
                case EFunctionType.Macro:
                    // Macro, Motor, SetOutput and Stop are built without the controller, so for
                    // these types mc is ignored and may be anything.
                    return new MacroFunction(valuesDelegate);
                case EFunctionType.Motor:
                    return new MotorFunction(valuesDelegate);
                case EFunctionType.Position:
                    return new PositionFunction(valuesDelegate, mc);
                case EFunctionType.SetOutput:
                    return new SetOutputFunction(valuesDelegate);
                case EFunctionType.SetVariable:
                    return new SetVariableFunction(valuesDelegate, mc);
                case EFunctionType.Velocity:
                    return new VelocityFunction(valuesDelegate, mc);
                case EFunctionType.Wait:
                    return new WaitFunction(valuesDelegate, mc);
                case EFunctionType.Stop:
                    return new StopFunction(valuesDelegate);
                case EFunctionType.ProfilePosition:
                    return new ProfilePositionFunction(valuesDelegate, mc);
                case EFunctionType.ProfileVelocity:
                    return new ProfileVelocityFunction(valuesDelegate, mc);
                case EFunctionType.ProfileForce:
                    return new ProfileForceFuncion(valuesDelegate, mc);
                case EFunctionType.Jump:
                    return new JumpFunction(valuesDelegate, mc);
                default:
                    // Any enum value without a case gives null rather than an exception, so
                    // callers must check the result before using it.
                    return null;
            }
            
        }
        
        #endregion
    }
}
