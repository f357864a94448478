/*
 * Macro function actions: call, jump, return, repeat or end the program.
 */
namespace MCComposer.Models
{
    public enum EMacroFunctionAction
    {
        Call,
        Jump,
        Return,
        Repeat,
        EndProgram
    }
}
