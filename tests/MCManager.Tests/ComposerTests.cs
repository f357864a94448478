/*
 * Builds macros function by function through FunctionFactory and ComposerMacro, then checks what
 * the Composer produces from them: the code list from getMacroCode, files saved and loaded in the
 * temp directory, writes to and reads from the simulated drive, and the undo, delete and copy/move
 * paths. Most checks compare macro code in the "index/subindex=value" form that Code makes, so two
 * macros are equal when they emit the same instructions in the same order. The tests share the
 * drive from Drive(), the ComposerFileManager singleton and fixed temp file names that each run
 * overwrites.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MCComposer.Models;
using MCManager.Models;
using Xunit;
using static MCManager.Tests.OnlineDrive;

namespace MCManager.Tests
{
    /// <summary>
    /// The Composer's jobs through its models, called as its view models call them (the view models hold WPF
    /// types Mono can't load): .ximf save/load, .mlm export, download to the simulated drive, undo/redo,
    /// copy/move.
    /// </summary>
    public class ComposerTests
    {
        /// <summary>
        /// The value read back for a program memory slot at which the read-back loop stops.
        /// </summary>
        private const string EMPTY_SLOT = "0xFFFFFFF1FFFFFFFF";

        /// <summary>
        /// No-op change callback, passed wherever the factory or the loader needs one.
        /// </summary>
        private static readonly OnChangedValuesDelegate Refresh = () => { };

        /// <summary>
        /// Creates a function bound to the drive and the no-op callback, appends it to the macro
        /// and returns it so the test can set its properties.
        /// </summary>
        private static IComposerFunction Add(ComposerMacro macro, EFunctionType type, MotionController mc)
        {
            IComposerFunction function = FunctionFactory.Create(type, Refresh, mc);
            macro.addFunction(function, null);
            return function;
        }

        /// <summary>
        /// SetOutput (2 instructions), Stop labelled "end", Jump to label "end": the jump skips the 2 instructions.
        /// </summary>
        private static void FillStopAndJump(ComposerMacro macro, MotionController mc)
        {
            Add(macro, EFunctionType.SetOutput, mc);
            StopFunction stop = (StopFunction)Add(macro, EFunctionType.Stop, mc);
            stop.Mode = EStopFunctionMode.Slowstop;
            stop.Label = "end";
            JumpFunction jump = (JumpFunction)Add(macro, EFunctionType.Jump, mc);
            jump.JumpType = EJumpFunctionType.Label;
            jump.LabelName = "end";
        }

        /// <summary>
        /// Skips instructions with an empty Index, as the download does, and turns the rest into
        /// strings so whole lists compare with Assert.Equal and single instructions match with
        /// Contains or StartsWith.
        /// </summary>
        private static List<string> Code(ComposerMacro macro)
        {
            return macro.getMacroCode().Instructions.Where(i => i.Index != "").Select(i => i.Index + "/" + i.Subindex + "=" + i.Value).ToList();
        }

        [Fact]
        public void AMacroSavedAsXimfLoadsBackEqual()
        {
            MotionController mc = Drive();
            ComposerFile file = new ComposerFile("Unnamed.ximf");
            ComposerMacro macro = file.GetMacro(3);
            macro.Description = "several kinds";
            FillStopAndJump(macro, mc);
            ForceFunction force = (ForceFunction)Add(macro, EFunctionType.Force, mc);
            force.TargetForceMethod = EForceFunctionTargetForce.Variable;
            force.RegisterForceIndex = "0x6064";
            ((PositionFunction)Add(macro, EFunctionType.Position, mc)).TargetPositionConstant = "1000";
            Add(macro, EFunctionType.Wait, mc).Comment = "wait";
            Add(macro, EFunctionType.If, mc).Active = false;
            // The file's first interruption is pointed at macro 3 and switched on, to check after
            // loading that interruptions are saved too.
            file.Interruptions[0].MacroNumber = "3";
            file.Interruptions[0].IsActive = true;

            string dir = Path.GetTempPath();
            // Saved and loaded under the same name in the temp directory; a file from an earlier
            // run is overwritten.
            ComposerFileManager.Instance.SaveMacrosToFile(dir, "composer_test.ximf", file);
            // Loading needs the callback and the drive, as Add does, because the functions are
            // rebuilt on load.
            ComposerFile loaded = ComposerFileManager.Instance.LoadComposerFile(dir, "composer_test.ximf", Refresh, mc);

            ComposerMacro back = loaded.GetMacro(3);
            Assert.Equal("several kinds", back.Description);
            // Compares type, label, comment, active flag and description of each function in
            // order.
            Assert.Equal(macro.Functions.Select(f => f.Type + "|" + f.Label + "|" + f.Comment + "|" + f.Active + "|" + f.Description),
                         back.Functions.Select(f => f.Type + "|" + f.Label + "|" + f.Comment + "|" + f.Active + "|" + f.Description));
            // The code comparison covers the parameter values the string above leaves out, such as
            // the force register and the position constant.
            Assert.Equal(Code(macro), Code(back));
            Assert.Equal("3", loaded.Interruptions[0].MacroNumber);
            Assert.True(loaded.Interruptions[0].IsActive);
        }

        [Fact]
        public void AMacroExportedAsMlmHoldsItsCode()
        {
            MotionController mc = Drive();
            ComposerMacro macro = new ComposerFile("Unnamed.ximf").GetMacro(7);
            FillStopAndJump(macro, mc);

            // As the macro editor saves a .mlm: the macro's code through the macro file serializer.
            EmclMacro code = macro.getMacroCode();
            MacroFileSerializer serializer = new MacroFileSerializer();
            serializer.SaveSingleMacroToMlmFile(Path.GetTempPath(), "composer_test.mlm", code);

            List<EmclMacro> macros = serializer.LoadMacrosFromMlmFile(Path.GetTempPath(), "composer_test.mlm");
            Assert.Single(macros);
            // The first instruction carries the macro's number, so macro 7 gives "0x7".
            Assert.Equal("0x7", macros[0].Instructions.ElementAt(0).Value);
            Assert.Equal(code.Instructions.Select(i => i.Index + "/" + i.Subindex + "=" + i.Value),
                         macros[0].Instructions.Select(i => i.Index + "/" + i.Subindex + "=" + i.Value));
        }

        [Fact]
        public void AMacroDownloadedToTheDriveIsReadBack()
        {
            MotionController mc = Drive();
            ComposerMacro macro = new ComposerFile("Unnamed.ximf").GetMacro(9);
            FillStopAndJump(macro, mc);
            ((PositionFunction)Add(macro, EFunctionType.Position, mc)).TargetPositionConstant = "-500";

            // The macro editor's download (after stopping the motion): reset the macro named by the first
            // instruction, write the code.
            EmclMacro code = macro.getMacroCode();
            // Fails the test before any code is written when the drive rejects this write.
            Assert.False(mc.writeMCObjectToNetworkConfirmed("0x2c04", "0x04", code.Instructions.ElementAt(0).Value).ErrorFound);
            // Instructions with an empty Index are not written, matching what Code leaves out.
            foreach (MacroInstruction instruction in code.Instructions.Where(i => i.Index != ""))
            {
                MCObjectIOResult result = mc.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                // On failure the assertion message shows the drive's error text.
                Assert.False(result.ErrorFound, result.ErrorFound ? result.ErrorInfo.ErrorInfo : "");
            }

            // The program memory page's read back, slot by slot up to the first empty one.
            DataTransformer dt = new DataTransformer();
            List<ulong> read = new List<ulong>();
            // Selects macro 9, the number the macro was taken as, for reading back.
            mc.writeMCObjectToNetworkConfirmed("0x2c05", "0x01", "9");
            // At most 128 slots are read; a macro with no empty slot is read through all 128.
            for (int slot = 0; slot < 128; slot++)
            {
                // The slot number goes to the drive in hex, so slot 10 is sent as "0xA".
                mc.writeMCObjectToNetworkConfirmed("0x2c05", "0x02", "0x" + slot.ToString("X"));
                string value = mc.readMCObjectFromNetworkConfirmed("0x2c05", "0x03").Object.Value;
                if (value == EMPTY_SLOT)
                {
                    break;
                }
                read.Add(dt.getNumericValueU64(value));
            }
            // Only the subindex 0x03 instructions are expected in the slots, in order, so a
            // missing, extra or reordered instruction fails the check.
            Assert.Equal(code.Instructions.Where(i => i.Subindex == "0x03").Select(i => dt.getNumericValueU64(i.Value)), read);
        }

        [Fact]
        public void UndoAndRedoOfAnAddedFunction()
        {
            MotionController mc = Drive();
            ComposerMacro macro = new ComposerFile("Unnamed.ximf").GetMacro(1);
            JumpFunction jump = (JumpFunction)Add(macro, EFunctionType.Jump, mc);
            // Set after the add, so the state saved when the jump was added still holds the
            // default 0.
            jump.InstructionNumber = 4;
            Add(macro, EFunctionType.Stop, mc);

            // Undo returns to the state the jump was added in; redo to the one the stop was added in.
            macro.UnDo();
            JumpFunction restored = (JumpFunction)macro.Functions.Single();
            Assert.Equal(EJumpFunctionType.Instruction, restored.JumpType);
            Assert.Equal(0u, restored.InstructionNumber);
            // Redo brings back 4 as well, because the jump's edit was already made when the stop
            // was added.
            macro.ReDo();
            Assert.Equal(2, macro.Functions.Count);
            Assert.Equal(4u, ((JumpFunction)macro.Functions[0]).InstructionNumber);

            // An edit made on an undone state leaves the state undo returns to unchanged.
            macro.UnDo();
            ((JumpFunction)macro.Functions.Single()).InstructionNumber = 8;
            macro.ReDo();
            macro.UnDo();
            // The 8 set before this redo is lost too, as the redone state was saved before that
            // edit.
            Assert.Equal(0u, ((JumpFunction)macro.Functions.Single()).InstructionNumber);
        }

        [Fact]
        public void DeletedFunctionsCanBeUndone()
        {
            MotionController mc = Drive();
            ComposerMacro macro = new ComposerFile("Unnamed.ximf").GetMacro(5);
            IComposerFunction wait = Add(macro, EFunctionType.Wait, mc);
            IComposerFunction stop = Add(macro, EFunctionType.Stop, mc);
            IComposerFunction motor = Add(macro, EFunctionType.Motor, mc);

            // The editor passes the grid's selected rows, then deletes all.
            macro.DeleteFunctions(new ObservableCollection<object> { wait, motor });
            // Same instance, not a copy: deleting by the selected objects leaves the remaining
            // function itself in place.
            Assert.Same(stop, macro.Functions.Single());
            macro.deleteAllFunctions();
            Assert.Empty(macro.Functions);

            // One undo reverses only the delete-all, giving back the stop and not the three
            // functions from before the selective delete.
            macro.UnDo();
            Assert.Equal(EFunctionType.Stop, macro.Functions.Single().Type);
        }

        [Fact]
        public void AFunctionCanBeAddedAfterAnUndoAndClosingTheMacro()
        {
            MotionController mc = Drive();
            ComposerMacro macro = new ComposerFile("Unnamed.ximf").GetMacro(2);
            Add(macro, EFunctionType.Wait, mc);
            Add(macro, EFunctionType.Stop, mc);
            // Removes the stop, leaving the wait.
            macro.UnDo();

            // As the macro editor does when its pane closes; the macro stays in the file and opens again.
            macro.ClearMemento();
            Add(macro, EFunctionType.Motor, mc);

            // The motor follows the wait directly; the stop removed by undo does not come back.
            Assert.Equal(new[] { EFunctionType.Wait, EFunctionType.Motor }, macro.Functions.Select(f => f.Type).ToArray());
        }

        [Fact]
        public void AConditionalWaitCountsItsLoopInstruction()
        {
            MotionController mc = Drive();
            ComposerMacro macro = new ComposerFile("Unnamed.ximf").GetMacro(4);
            WaitFunction wait = (WaitFunction)Add(macro, EFunctionType.Wait, mc);
            wait.WaitType = EWaitFunctionType.Conditional;
            wait.Condition = EWaitFunctionCondition.ActualPosition;

            // As the memory charts count it: the macro's code, then its used memory.
            int instructions = Code(macro).Count(i => i.StartsWith("0x2c05/0x03"));
            macro.UpdateMemoryUsage();
            Assert.Equal(3, instructions);
            // The used memory must count those same instructions, 3 here.
            Assert.Equal(instructions, macro.Memory.UsedMemory);
        }

        [Fact]
        public void ClosingTheComposerForgetsTheDrivesMacros()
        {
            MotionController mc = Drive();
            // The file is kept per drive name, so the same name gives the same file until it is
            // cleared.
            ComposerFile file = ComposerFileManager.Instance.GetDriveFile(mc.Name);
            IComposerFunction stop = Add(file.GetMacro(2), EFunctionType.Stop, mc);

            // As the Composer's view model does when its window closes.
            ComposerFileManager.Instance.ClearFile(mc.Name);

            // Clearing detaches the macro's functions from their callback.
            Assert.Null(stop.Delegate);
            ComposerFile reopened = ComposerFileManager.Instance.GetDriveFile(mc.Name);
            // After clearing, the same name gives a new, empty file.
            Assert.NotSame(file, reopened);
            Assert.Empty(reopened.GetMacro(2).Functions);
        }

        [Fact]
        public void MovingAMacroWithStopAndJumpKeepsItsCode()
        {
            MotionController mc = Drive();
            ComposerFile file = new ComposerFile("Unnamed.ximf");
            FillStopAndJump(file.GetMacro(1), mc);
            // The first instruction is left out because it carries the macro's number, which the
            // move changes from 1 to 2.
            List<string> before = Code(file.GetMacro(1)).Skip(1).ToList();

            // With the flag set to true, the assertions expect the source macro to end up empty.
            file.MoveMacroFunctions(1, 2, true);

            Assert.Empty(file.GetMacro(1).Functions);
            ComposerMacro moved = file.GetMacro(2);
            // The stop's mode and the jump's type survive the move.
            Assert.Equal(EStopFunctionMode.Slowstop, ((StopFunction)moved.Functions[1]).Mode);
            Assert.Equal(EJumpFunctionType.Label, ((JumpFunction)moved.Functions[2]).JumpType);
            Assert.Equal(before, Code(moved).Skip(1).ToList());
            // The jump to "end" passes over the 2 instructions of SetOutput.
            Assert.Contains("0x2c05/0x03=0x" + (372677542089326592UL + 2).ToString("X"), before);
        }

        [Fact]
        public void CopyingAMacroOntoItselfKeepsItsFunctions()
        {
            MotionController mc = Drive();
            ComposerFile file = new ComposerFile("Unnamed.ximf");
            FillStopAndJump(file.GetMacro(1), mc);
            List<string> before = Code(file.GetMacro(1));

            // The copy/move window with its target set to the macro's own number.
            file.MoveMacroFunctions(1, 1, true);

            // Three functions, so copying onto the same number neither empties the macro nor
            // doubles its functions.
            Assert.Equal(3, file.GetMacro(1).Functions.Count);
            // Even the first instruction matches, since the macro's number stays 1.
            Assert.Equal(before, Code(file.GetMacro(1)));
        }

        [Fact]
        public void AJumpOverADisabledFunctionLandsOnItsTarget()
        {
            MotionController mc = Drive();
            ComposerMacro macro = new ComposerFile("Unnamed.ximf").GetMacro(6);
            JumpFunction jump = (JumpFunction)Add(macro, EFunctionType.Jump, mc);
            jump.InstructionNumber = 1;
            // Inactive, so the stop is the jump's target as instruction 1.
            Add(macro, EFunctionType.SetOutput, mc).Active = false;
            Add(macro, EFunctionType.Stop, mc);

            // As the macro editor numbers the active functions: the jump is 0, the stop 1.
            macro.UpdateMemoryUsage();

            // The disabled SetOutput emits nothing, so the stop follows the jump's 1 instruction.
            Assert.Contains("0x2c05/0x03=0x" + (372677542089326592UL + 1).ToString("X"), Code(macro));
        }

        [Fact]
        public void ANegativeConstantKeepsTheAddInstruction()
        {
            MotionController mc = Drive();
            SetVariableFunction add = (SetVariableFunction)Add(new ComposerFile("Unnamed.ximf").GetMacro(8), EFunctionType.SetVariable, mc);
            add.Operation = ESetVariableOperationType.Add;

            // Single fails the test if that comment is missing or repeated; the value is parsed as
            // decimal text.
            Func<ulong> addition = () => ulong.Parse(add.getMacroCode().Instructions.Single(i => i.Comment == "Add Acc with Constant").Value);
            add.ConstantValue = "5";
            ulong positive = addition();
            add.ConstantValue = "-5";
            ulong negative = addition();

            // Only the constant's 32 bits change; the operation and register bits stay.
            Assert.Equal(positive >> 32, negative >> 32);
            // -5 as 32-bit two's complement is 0xFFFFFFFF - 4 = 0xFFFFFFFB.
            Assert.Equal(0xFFFFFFFBUL, negative & 0xFFFFFFFF);
        }

        [Fact]
        public void AMalformedFileIsNotLoaded()
        {
            string dir = Path.GetTempPath();
            // A file whose only function has a type the loader does not know.
            File.WriteAllText(dir + "composer_bad.ximf",
                "<JallanexMacros><Macro Number=\"1\"><Functions><Function Type=\"Teleport\" Comment=\"\" /></Functions></Macro></JallanexMacros>");

            // The error must name both the macro number and the unknown type so the user can find
            // the bad entry.
            Exception e = Assert.ThrowsAny<Exception>(() => ComposerFileManager.Instance.LoadComposerFile(dir, "composer_bad.ximf", Refresh, Drive()));
            Assert.Contains("Macro 1", e.Message);
            Assert.Contains("Teleport", e.Message);
        }
    }
}
