/*
 * Reads and writes macro files as XML: a root element holding an optional InterruptionsInfo list
 * and one or more Macro elements, each with a Functions element of Function entries.
 * LoadComposerFile parses the whole document into a ComposerFile, handing each Function node to
 * GetFunctionFromNode. That method builds the matching IComposerFunction through FunctionFactory
 * and fills its fields from child elements. SaveSingleMacroToFile and SaveAllMacrosToFile write
 * the same layout, and CreateFunctionPropertiesByType emits the child elements the loader later
 * reads back. GetFunctionTypeFromString and GetFunctionTypeToString translate between
 * EFunctionType values and the Type attribute, so both directions must use the same names for a
 * file to round-trip.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;
using MCManager;
using MCManager.Models;

namespace MCComposer.Models
{
    /// <summary>
    /// Holds no instance state apart from the six name constants, so one instance can serve any
    /// number of loads and saves. Every method either returns a finished result or throws an
    /// Exception that carries only a message.
    /// </summary>
    public class ComposerFileSerializer
    {
        /// <summary>
        /// Type-attribute strings for the profile function types. In the file, "Position" means
        /// EFunctionType.ProfilePosition, not EFunctionType.Position. The Motor function also
        /// reuses the "Position" constant as the name of its child element.
        /// </summary>
        const string sCProfilePositionTypeName = "Position";
        const string sCProfileVelocityTypeName = "Velocity";
        const string sCProfileForceTypeName = "Force";

        /// <summary>
        /// Type-attribute strings for the plain Position, Velocity and Force types. These carry a
        /// "Simple" suffix because the unsuffixed names above already belong to the profile types.
        /// For example, EFunctionType.Velocity is written as "VelocitySimple" and read back from
        /// it.
        /// </summary>
        const string sCPositionTypeName = "PositionSimple";
        const string sCVelocityTypeName = "VelocitySimple";
        const string sCForceTypeName = "ForceSimple";

        /// <summary>
        /// Builds a ComposerFile named sFileName from the XML at sFilePath + sFileName. It reads
        /// interruptions first and then macros, and fills each macro's functions in document order.
        /// valuesDelegate and mc are not used here; they are passed through to FunctionFactory for
        /// every function created. Nothing partial is returned: any failure ends in a thrown
        /// Exception.
        /// </summary>
        internal ComposerFile LoadComposerFile(String sFilePath, String sFileName, OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            ComposerFile            file = null;
            ObservableCollection<ComposerInterruption> interruptions = null;
            ObservableCollection<ComposerMacro>        macros = null;

            try
            {
                // The ComposerFile is created before parsing, but its Macros and Interruptions are
                // only assigned once every element has loaded.
                file = new ComposerFile(sFileName);

                macros                 = new ObservableCollection<ComposerMacro>();
                interruptions          = new ObservableCollection<ComposerInterruption>();

                XmlDocument doc   = new XmlDocument();
                // With no resolver set, the loader does not fetch external DTDs or entities that
                // the XML refers to.
                doc.XmlResolver = null;
                // The two parts are joined with no separator, so sFilePath must already end in a
                // directory separator or be empty.
                doc.Load(sFilePath + sFileName);

                // GetElementsByTagName searches the whole document at any depth, so Interruption
                // elements are found wherever they sit. A file written by SaveSingleMacroToFile
                // has none and yields an empty Interruptions collection.
                XmlNodeList xnList = doc.GetElementsByTagName("Interruption");
                foreach (XmlNode xn in xnList)
                {
                    // Vector, Source and MacroNumber are required. A missing one gives a null
                    // attribute and a NullReferenceException on .Value, which the outer catch
                    // turns into a plain Exception with the same message.
                    var vector = xn.Attributes["Vector"].Value;
                    var source = xn.Attributes["Source"].Value;
                    var macroNumber = xn.Attributes["MacroNumber"].Value;
                    // Active is optional and defaults to true. When present it must be text that
                    // Convert.ToBoolean accepts, such as the "True" or "False" the save methods
                    // write; anything else throws a FormatException.
                    var active = true;
                    if (xn.Attributes["Active"] != null)
                    {
                        active = Convert.ToBoolean(xn.Attributes["Active"].Value);
                    }
                    // The Source attribute becomes the second constructor argument.
                    // SaveAllMacrosToFile writes it from interruption.Name, so the two must stay
                    // paired.
                    ComposerInterruption ci = new ComposerInterruption(vector, source);
                    ci.MacroNumber = macroNumber;
                    ci.IsActive = active;
                    interruptions.Add(ci);
                }

                // One DataTransformer instance is reused to parse every macro number in the file.
                DataTransformer dataTransformer = new DataTransformer();

                // Macro elements are also found at any depth. Each one becomes exactly one
                // ComposerMacro, added in document order.
                XmlNodeList nodeListMacros = doc.GetElementsByTagName("Macro");
                foreach (XmlNode node in nodeListMacros)
                {                  
                    // Number is required. A missing attribute throws here, outside the inner try,
                    // so that error carries no "Macro N:" prefix.
                    var sMacroNumber = node.Attributes["Number"].Value;

                    // Number is parsed before the inner try, so a parse failure here is also
                    // reported without the macro-number prefix.
                    UInt16 iMacroNumber = dataTransformer.getNumericValueU16(sMacroNumber);

                    try
                    {   
                        // Description is optional; an absent attribute becomes the empty string
                        // rather than null.
                        var description = "";
                        if (node.Attributes["Description"] != null)
                        {
                            description = node.Attributes["Description"].Value;
                        }
                            
                        ComposerMacro macro  = new ComposerMacro(iMacroNumber, description);

                        // A Macro element with no children leaves macro.Functions as the
                        // constructor set it; only a macro with children gets a fresh collection
                        // assigned.
                        if (node.HasChildNodes)
                        {
                            ObservableCollection<IComposerFunction> arrFunctions = new ObservableCollection<IComposerFunction>();

                            XmlNodeList childNodes    = node.ChildNodes;
                            // Only the first child is read, whatever its name, and any later
                            // siblings are ignored. XmlDocument drops indentation whitespace by
                            // default, so in files written by this class the first child is the
                            // Functions element. An empty <Functions /> has no children, so the
                            // macro gets an empty list.
                            if (childNodes.Item(0).HasChildNodes == true)   // Functions tag
                            {
                                XmlNodeList functionsNodes = childNodes.Item(0).ChildNodes;
                                foreach (XmlNode functionNode in functionsNodes)
                                {
                                    // A null result means the node had no Type attribute, or no
                                    // attributes at all, such as an XML comment. Such nodes are
                                    // skipped rather than failing the macro.
                                    IComposerFunction function = GetFunctionFromNode(functionNode, valuesDelegate, mc);
                                    if (function != null)
                                    {
                                        arrFunctions.Add(function);
                                    }
                                }
                            }
                            // Replaces any collection the constructor created, even when no
                            // function was added.
                            macro.Functions = arrFunctions;
                        }

                        // This runs after the functions are in place, so it sees the final list,
                        // including the empty or unchanged case.
                        macro.UpdateMemoryUsage();

                        macros.Add(macro);
                    }
                    catch (Exception exc)
                    {
                        // The macro number is prefixed to the message. For example, a bad function
                        // in macro 3 reports "Macro 3: Unable to load HomingFunction". Only the
                        // message is kept; the inner exception object is dropped.
                        throw new Exception("Macro " + sMacroNumber + ": " + exc.Message);
                    }
                }

                // Both collections are assigned together at the end, so a returned file always has
                // both filled from this document.
                file.Macros  = macros;
                file.Interruptions = interruptions;
            }
            catch (Exception exc)
            {
                // Re-wrapping keeps only the message text. Callers see a plain Exception whatever
                // the original type was, and no inner exception is attached.
                throw new Exception(exc.Message);
            }

            return file;
        }

        /// <summary>
        /// Writes one macro as a complete file with the same root element as SaveAllMacrosToFile
        /// but no InterruptionsInfo section. The function layout is identical, so LoadComposerFile
        /// can read the result back. It returns true on success and throws otherwise; false is
        /// never returned.
        /// </summary>
        internal bool SaveSingleMacroToFile(String sFilePath, String sFileName, ComposerMacro macro)
        {
            bool bReturnArgument = false;
            Encoding encoding = Encoding.UTF8;

            try
            {
                // As with loading, the path and name are joined directly, so sFilePath must carry
                // its trailing separator.
                string sFullPath = sFilePath + sFileName;

                // This XmlTextWriter constructor creates the file, or truncates an existing one,
                // before anything is written.
                XmlTextWriter textWriter = new XmlTextWriter(sFullPath, encoding);

                // opens the document
                textWriter.Formatting = Formatting.Indented;
                // Writes the XML declaration with the UTF-8 encoding chosen above, before the root
                // element opens.
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("JallanexMacros");
                // Records the application version from CommonValues on the root element. Nothing
                // in the loader reads it back.
                textWriter.WriteAttributeString("MotionLabVersion", CommonValues.sCSoftwareVersion);

                //  Write Macro Configuration

                textWriter.WriteStartElement("Macro");
                // The number is written with ToString and parsed back by
                // DataTransformer.getNumericValueU16 when loading.
                textWriter.WriteAttributeString("Number", macro.Number.ToString());
                textWriter.WriteAttributeString("Description", macro.Description);
                
                //  Write Functions

                textWriter.WriteStartElement("Functions");

                // Each function becomes one Function element, in list order. That order is the
                // order the loader rebuilds.
                foreach (IComposerFunction function in macro.Functions)
                {
                    textWriter.WriteStartElement("Function");
                    // The Type attribute goes through the constant mapping. For example,
                    // EFunctionType.ProfilePosition is written as "Position", and
                    // GetFunctionTypeFromString reads that back as ProfilePosition.
                    textWriter.WriteAttributeString("Type", GetFunctionTypeToString(function.Type));
                    textWriter.WriteAttributeString("Comment", function.Comment);
                    // bool.ToString gives "True" or "False", which Convert.ToBoolean accepts when
                    // the file is loaded.
                    textWriter.WriteAttributeString("Active", function.Active.ToString());
                    textWriter.WriteAttributeString("Label", function.Label.ToString());

                    // Type-specific child elements must come after all attribute writes. An
                    // XmlWriter rejects WriteAttributeString once element content has begun.
                    CreateFunctionPropertiesByType(textWriter, function);

                    textWriter.WriteEndElement();
                }

                // The closing calls must match the opening calls in reverse: Functions, then
                // Macro, then the root. WriteEndDocument would close any element still open.
                textWriter.WriteEndElement();


                // Close Macro
                textWriter.WriteEndElement();

                // Close JallanexMacros
                textWriter.WriteEndElement();

                // ends the document
                textWriter.WriteEndDocument();
                // Close flushes buffered output and releases the file. Until then, the document on
                // disk may be incomplete.
                textWriter.Close();

                // This point is only reached when every write succeeded.
                bReturnArgument = true;
            }
            catch (Exception exc)
            {
                // Any writer or property failure is re-thrown with a method-name prefix; only the
                // message survives.
                throw new Exception("ComposerMacroFileSerializer.SaveSingleMacroToFile: " + exc.Message);
            }

            return bReturnArgument;
        }

        /// <summary>
        /// Writes the whole ComposerFile: the root element, then InterruptionsInfo, then one Macro
        /// element per macro in collection order. Each macro uses the same layout as
        /// SaveSingleMacroToFile. It returns true on success and throws on any failure.
        /// </summary>
        internal bool SaveAllMacrosToFile(String sFilePath, String sFileName, ComposerFile composerFile)
        {
            bool bReturnArgument = false;
            Encoding encoding = Encoding.UTF8;

            try
            {
                // The directory part must end in a separator, because the two strings are simply
                // concatenated.
                string sFullPath = sFilePath + sFileName;

                // Opening the writer creates or truncates the target file immediately.
                XmlTextWriter textWriter = new XmlTextWriter(sFullPath, encoding);

                // opens the document
                textWriter.Formatting = Formatting.Indented;
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("JallanexMacros");
                textWriter.WriteAttributeString("MotionLabVersion", CommonValues.sCSoftwareVersion);

                // The loader finds Interruption elements by tag name anywhere in the document, so
                // this wrapper element and its position are not required for reading.
                textWriter.WriteStartElement("InterruptionsInfo");
                foreach (ComposerInterruption interruption in composerFile.Interruptions)
                {
                    textWriter.WriteStartElement("Interruption");
                    // These four attributes are exactly the ones LoadComposerFile reads. Name is
                    // written as Source, and Active as "True" or "False".
                    textWriter.WriteAttributeString("Vector", interruption.InterruptVector);
                    textWriter.WriteAttributeString("Source", interruption.Name);
                    textWriter.WriteAttributeString("MacroNumber", interruption.MacroNumber);
                    textWriter.WriteAttributeString("Active", interruption.IsActive.ToString());
                    textWriter.WriteEndElement();
                }
                // InterruptionsInfo is closed before the first Macro is opened, so interruptions
                // and macros are siblings under the root element.
                textWriter.WriteEndElement();

                //  Write Macro Configuration
                foreach (ComposerMacro macro in composerFile.Macros)
                {
                    // Macro elements sit directly under the root, one per ComposerMacro, with the
                    // same Number and Description attributes the loader expects.
                    textWriter.WriteStartElement("Macro");
                    textWriter.WriteAttributeString("Number", macro.Number.ToString());
                    textWriter.WriteAttributeString("Description", macro.Description);              

                    //  Write Functions

                    textWriter.WriteStartElement("Functions");

                    // The Function attributes are written in this fixed order: Type, Comment,
                    // Active, Label. All of them precede the type-specific child elements.
                    foreach (IComposerFunction function in macro.Functions)
                    {
                        textWriter.WriteStartElement("Function");
                        textWriter.WriteAttributeString("Type", GetFunctionTypeToString(function.Type));
                        textWriter.WriteAttributeString("Comment", function.Comment);
                        textWriter.WriteAttributeString("Active", function.Active.ToString());
                        textWriter.WriteAttributeString("Label", function.Label.ToString());

                        // Shared with SaveSingleMacroToFile, so both save methods write identical
                        // function bodies.
                        CreateFunctionPropertiesByType(textWriter, function);

                        textWriter.WriteEndElement();
                    }

                    textWriter.WriteEndElement();


                    // Close Macro
                    textWriter.WriteEndElement();
                }

                // Close JallanexMacros
                textWriter.WriteEndElement();

                // ends the document
                textWriter.WriteEndDocument();
                // Flushes and closes the file. This is reached only if every element above was
                // written without an exception.
                textWriter.Close();

                bReturnArgument = true;
            }
            catch (Exception exc)
            {
                // Errors are reported with this method's name as a prefix; the original exception
                // type is not kept.
                throw new Exception("ComposerMacroFileSerializer.SaveAllMacrosToFile: " + exc.Message);
            }

            return bReturnArgument;
        }

        /// <summary>
        /// Writes one child element per stored field of the concrete function class. Each element
        /// name must match the one GetFunctionFromNode looks up. Enum fields are written with
        /// ToString, which gives the member name, and read back with Enum.Parse. Renaming an enum
        /// member therefore breaks files that were already saved.
        /// </summary>
        private void CreateFunctionPropertiesByType(XmlTextWriter textWriter, IComposerFunction function)
        {
            // Mapping the type to its string and back yields the same EFunctionType. The explicit
            // cases match the six constants, and every other name parses back from its own
            // ToString.
            string sFunctionType      = GetFunctionTypeToString(function.Type);
            EFunctionType eFunctionType = GetFunctionTypeFromString(sFunctionType);

            // The cast in each case assumes the object's class matches its Type property; a
            // mismatch throws InvalidCastException. A type with no case here gets no child
            // elements at all.
            switch (eFunctionType)
            {
                case EFunctionType.Oscillation:
                    OscillationFunction functionDrv = (OscillationFunction)function;
                    // This child element is named "Type", the same name as the Function's Type
                    // attribute. They do not clash, because SelectSingleNode("Type") only matches
                    // child elements.
                    textWriter.WriteElementString("Type", functionDrv.OscillationType.ToString());
                    textWriter.WriteElementString("Amplitude", functionDrv.AmplitudeConstant);
                    textWriter.WriteElementString("Frequency", functionDrv.FrequencyConstant);
                    break;
                case EFunctionType.Force:
                    ForceFunction funcForce = (ForceFunction)function;
                    // The element is named "TargetForce" even though the property is
                    // TargetForceConstant. The loader reads the same element name.
                    textWriter.WriteElementString("TargetForce", funcForce.TargetForceConstant);
                    // The loader treats TargetForceMethod as optional. It reads the two register
                    // elements only when this element is present, so the three belong together.
                    textWriter.WriteElementString("TargetForceMethod", funcForce.TargetForceMethod.ToString());
                    textWriter.WriteElementString("RegisterForceIndex", funcForce.RegisterForceIndex);
                    textWriter.WriteElementString("RegisterForceSubIndex", funcForce.RegisterForceSubIndex);
                    textWriter.WriteElementString("WaitMode", funcForce.WaitMode.ToString());
                    break;
                case EFunctionType.GetVariable:
                    GetVariableFunction funcGetVar = (GetVariableFunction)function;
                    textWriter.WriteElementString("Index", funcGetVar.Index);
                    textWriter.WriteElementString("SubIndex", funcGetVar.SubIndex);
                    break;
                case EFunctionType.Homing:
                    HomingFunction funcHoming = (HomingFunction)function;
                    // Four homing enums are written as member names. The six string fields that
                    // follow are written verbatim.
                    textWriter.WriteElementString("Method", funcHoming.Method.ToString());
                    textWriter.WriteElementString("Direction", funcHoming.Direction.ToString());
                    textWriter.WriteElementString("Switch", funcHoming.Switch.ToString());
                    textWriter.WriteElementString("HomeEdge", funcHoming.HomeEdge.ToString());
                    textWriter.WriteElementString("Acceleration", funcHoming.Acceleration);
                    textWriter.WriteElementString("VelocityStopSearch", funcHoming.VelocityStopSearch);
                    textWriter.WriteElementString("VelocityIndexSearch", funcHoming.VelocityIndexSearch);
                    textWriter.WriteElementString("ForceEndstopDetection", funcHoming.ForceEndstopDetection);
                    textWriter.WriteElementString("Timeout", funcHoming.Timeout);
                    textWriter.WriteElementString("HomeOffset", funcHoming.HomeOffset);
                    break;
                case EFunctionType.If:
                    IfFunction funcIf = (IfFunction)function;
                    // The If function writes every branch field whatever Condition or Action is
                    // selected. On loading, the unused ones are simply restored as stored.
                    textWriter.WriteElementString("Condition", funcIf.Condition.ToString());
                    textWriter.WriteElementString("AnalogInput", funcIf.AnalogInput.ToString());
                    textWriter.WriteElementString("DigitalInput", funcIf.DigitalInput.ToString());
                    textWriter.WriteElementString("RegisterIfIndex", funcIf.RegisterIfIndex);
                    textWriter.WriteElementString("RegisterIfSubIndex", funcIf.RegisterIfSubIndex);
                    textWriter.WriteElementString("ConditionValue", funcIf.ConditionValue.ToString());
                    textWriter.WriteElementString("ConditionDigitalInput", funcIf.ConditionDigitalInput.ToString());
                    // The loader treats ConditionMotor and ActionMotorThen as optional and keeps
                    // the factory defaults when they are absent.
                    textWriter.WriteElementString("ConditionMotor", funcIf.ConditionMotor.ToString());
                    textWriter.WriteElementString("Threshold", funcIf.Threshold.ToString());
                    textWriter.WriteElementString("ConstantCondition", funcIf.ConstantCondition);
                    textWriter.WriteElementString("RegisterConditionIndex", funcIf.RegisterConditionIndex);
                    textWriter.WriteElementString("RegisterConditionSubIndex", funcIf.RegisterConditionSubIndex);
                    textWriter.WriteElementString("ActionThen", funcIf.ActionThen.ToString());
                    textWriter.WriteElementString("ActionMotorThen", funcIf.ActionMotorThen.ToString());
                    textWriter.WriteElementString("MacroNumberThen", funcIf.MacroNumberThen);
                    textWriter.WriteElementString("ActionElse", funcIf.ActionElse.ToString());
                    textWriter.WriteElementString("MacroNumberElse", funcIf.MacroNumberElse);
                    // The loader also treats these six jump fields as optional, one by one. The
                    // instruction numbers are written as plain unsigned decimal text for
                    // Convert.ToUInt32.
                    textWriter.WriteElementString("ThenJumpType", funcIf.ThenJumpType.ToString());
                    textWriter.WriteElementString("ThenInstructionNumber", funcIf.ThenInstructionNumber.ToString());
                    textWriter.WriteElementString("ThenLabelName", funcIf.ThenLabelName);
                    textWriter.WriteElementString("ElseJumpType", funcIf.ElseJumpType.ToString());
                    textWriter.WriteElementString("ElseInstructionNumber", funcIf.ElseInstructionNumber.ToString());
                    textWriter.WriteElementString("ElseLabelName", funcIf.ElseLabelName);
                    break;
                case EFunctionType.Macro:
                    MacroFunction funcMacro = (MacroFunction)function;
                    textWriter.WriteElementString("Action", funcMacro.Action.ToString());
                    // MacroNumber and NumRepetitions are written with ToString and read back
                    // through DataTransformer.getNumericValueU8.
                    textWriter.WriteElementString("MacroNumber", funcMacro.MacroNumber.ToString());
                    textWriter.WriteElementString("NumRepetitions", funcMacro.NumRepetitions.ToString());
                    break;
                case EFunctionType.Motor:
                    MotorFunction funcMotor = (MotorFunction)function;
                    // The Motor function's single element is named by sCProfilePositionTypeName,
                    // so it appears as <Position>. The loader reads it through the same constant.
                    textWriter.WriteElementString(sCProfilePositionTypeName, funcMotor.Position.ToString());
                    break;
                case EFunctionType.Position:
                    PositionFunction funcPosition = (PositionFunction)function;
                    textWriter.WriteElementString("Mode", funcPosition.Mode.ToString());
                    // The element name keeps the spelling "TargetPositon", matching the property.
                    // The loader uses the identical string, so both must change together.
                    textWriter.WriteElementString("TargetPositonMethod", funcPosition.TargetPositonMethod.ToString());
                    textWriter.WriteElementString("TargetPositionConstant", funcPosition.TargetPositionConstant);
                    textWriter.WriteElementString("RegisterPositionIndex", funcPosition.RegisterPositionIndex);
                    textWriter.WriteElementString("RegisterPositionSubIndex", funcPosition.RegisterPositionSubIndex);
                    textWriter.WriteElementString("SetpointMode", funcPosition.SetpointMode.ToString());
                    textWriter.WriteElementString("WaitMode", funcPosition.WaitMode.ToString());
                    break;
                case EFunctionType.SetOutput:
                    SetOutputFunction funcSetOutput = (SetOutputFunction)function;
                    // Digital and analog output settings are both written whatever Output is set
                    // to. AnalogValue is a string and is written as is.
                    textWriter.WriteElementString("Output", funcSetOutput.Output.ToString());
                    textWriter.WriteElementString("DigitalOutput", funcSetOutput.DigitalOutput.ToString());
                    textWriter.WriteElementString("DigitalValue", funcSetOutput.DigitalValue.ToString());
                    textWriter.WriteElementString("AnalogOutput", funcSetOutput.AnalogOutput.ToString());
                    textWriter.WriteElementString("AnalogValue", funcSetOutput.AnalogValue.ToString());
                    break;
                case EFunctionType.SetVariable:
                    SetVariableFunction funcSetVar = (SetVariableFunction)function;
                    textWriter.WriteElementString("Index", funcSetVar.Index);
                    textWriter.WriteElementString("SubIndex", funcSetVar.SubIndex);
                    // Every operand selector for every operation is written, not just the one
                    // Operation selects. The loader requires all of them.
                    textWriter.WriteElementString("Operation", funcSetVar.Operation.ToString());
                    textWriter.WriteElementString("AddOperands", funcSetVar.AddOperands.ToString());
                    textWriter.WriteElementString("MultiplyOperands", funcSetVar.MultiplyOperands.ToString());
                    textWriter.WriteElementString("AndOperands", funcSetVar.AndOperands.ToString());
                    textWriter.WriteElementString("OrOperands", funcSetVar.OrOperands.ToString());
                    textWriter.WriteElementString("XorOperands", funcSetVar.XorOperands.ToString());
                    textWriter.WriteElementString("SubtractOperands", funcSetVar.SubtractOperands.ToString());
                    textWriter.WriteElementString("DivideOperands", funcSetVar.DivideOperands.ToString());
                    textWriter.WriteElementString("ShiftLeftOperands", funcSetVar.ShiftLeftOperands.ToString());
                    textWriter.WriteElementString("ShiftRightOperands", funcSetVar.ShiftRightOperands.ToString());
                    textWriter.WriteElementString("ComplementOperands", funcSetVar.ComplementOperands.ToString());
                    textWriter.WriteElementString("ConstantValue", funcSetVar.ConstantValue);
                    textWriter.WriteElementString("Variable1Index", funcSetVar.Variable1Index);
                    textWriter.WriteElementString("Variable1SubIndex", funcSetVar.Variable1SubIndex);
                    textWriter.WriteElementString("Variable2Index", funcSetVar.Variable2Index);
                    textWriter.WriteElementString("Variable2SubIndex", funcSetVar.Variable2SubIndex);
                    break;
                case EFunctionType.Stop:
                    StopFunction funcStop = (StopFunction)function;
                    // The "Mode" element name is also used by the Position cases, but only inside
                    // its own Function element.
                    textWriter.WriteElementString("Mode", funcStop.Mode.ToString());
                    break;
                case EFunctionType.Velocity:
                    VelocityFunction funcVelocity = (VelocityFunction)function;
                    // The Velocity case writes the same fields as ProfileVelocity minus
                    // acceleration and deceleration. WaitMode uses EVelocityFunctionWaitMode in
                    // both.
                    textWriter.WriteElementString("TargetVelocityMethod", funcVelocity.TargetVelocityMethod.ToString());
                    textWriter.WriteElementString("TargetVelocityConstant", funcVelocity.TargetVelocityConstant);
                    textWriter.WriteElementString("RegisterVelocityIndex", funcVelocity.RegisterVelocityIndex);
                    textWriter.WriteElementString("RegisterVelocitySubIndex", funcVelocity.RegisterVelocitySubIndex);
                    textWriter.WriteElementString("WaitMode", funcVelocity.WaitMode.ToString());
                    break;
                case EFunctionType.Wait:
                    WaitFunction funcWait = (WaitFunction)function;
                    // Time, condition and value sources are all stored. The loader requires each
                    // of these fifteen elements.
                    textWriter.WriteElementString("WaitType", funcWait.WaitType.ToString());
                    textWriter.WriteElementString("Time", funcWait.Time);
                    textWriter.WriteElementString("RegisterTimeIndex", funcWait.RegisterTimeIndex);
                    textWriter.WriteElementString("RegisterTimeSubIndex", funcWait.RegisterTimeSubIndex);
                    textWriter.WriteElementString("Condition", funcWait.Condition.ToString());
                    textWriter.WriteElementString("AnalogInput", funcWait.AnalogInput.ToString());
                    textWriter.WriteElementString("DigitalInput", funcWait.DigitalInput.ToString());
                    textWriter.WriteElementString("RegisterConditionIndex", funcWait.RegisterConditionIndex);
                    textWriter.WriteElementString("RegisterConditionSubIndex", funcWait.RegisterConditionSubIndex);
                    textWriter.WriteElementString("ConditionValue", funcWait.ConditionValue.ToString());
                    textWriter.WriteElementString("ConditionInput", funcWait.ConditionInput.ToString());
                    textWriter.WriteElementString("Threshold", funcWait.Threshold.ToString());
                    textWriter.WriteElementString("ConstantValue", funcWait.ConstantValue);
                    textWriter.WriteElementString("RegisterValueIndex", funcWait.RegisterValueIndex);
                    textWriter.WriteElementString("RegisterValueSubIndex", funcWait.RegisterValueSubIndex);
                    break;
                case EFunctionType.ProfilePosition:
                    ProfilePositionFunction funcProfilePosition = (ProfilePositionFunction)function;
                    // Mode, target method, set-point and wait enums are shared with the Position
                    // case, and the loader parses them with the same enum types.
                    textWriter.WriteElementString("Mode", funcProfilePosition.Mode.ToString());
                    textWriter.WriteElementString("TargetPositonMethod", funcProfilePosition.TargetPositonMethod.ToString());
                    textWriter.WriteElementString("TargetPositionConstant", funcProfilePosition.TargetPositionConstant);
                    textWriter.WriteElementString("RegisterPositionIndex", funcProfilePosition.RegisterPositionIndex);
                    textWriter.WriteElementString("RegisterPositionSubIndex", funcProfilePosition.RegisterPositionSubIndex);
                    textWriter.WriteElementString("ProfileVelocity", funcProfilePosition.ProfileVelocity);
                    textWriter.WriteElementString("ProfileAcceleration", funcProfilePosition.ProfileAcceleration);
                    textWriter.WriteElementString("ProfileDeceleration", funcProfilePosition.ProfileDeceleration);
                    textWriter.WriteElementString("SetpointMode", funcProfilePosition.SetpointMode.ToString());
                    textWriter.WriteElementString("WaitMode", funcProfilePosition.WaitMode.ToString());
                    break;
                case EFunctionType.ProfileVelocity:
                    ProfileVelocityFunction funcProfileVelocity = (ProfileVelocityFunction)function;
                    // Same layout as the Velocity case, with the profile acceleration and
                    // deceleration strings added before WaitMode.
                    textWriter.WriteElementString("TargetVelocityMethod", funcProfileVelocity.TargetVelocityMethod.ToString());
                    textWriter.WriteElementString("TargetVelocityConstant", funcProfileVelocity.TargetVelocityConstant);
                    textWriter.WriteElementString("RegisterVelocityIndex", funcProfileVelocity.RegisterVelocityIndex);
                    textWriter.WriteElementString("RegisterVelocitySubIndex", funcProfileVelocity.RegisterVelocitySubIndex);
                    textWriter.WriteElementString("ProfileAcceleration", funcProfileVelocity.ProfileAcceleration);
                    textWriter.WriteElementString("ProfileDeceleration", funcProfileVelocity.ProfileDeceleration);
                    textWriter.WriteElementString("WaitMode", funcProfileVelocity.WaitMode.ToString());
                    break;
                case EFunctionType.ProfileForce:
                    ProfileForceFuncion funcProfileForce = (ProfileForceFuncion)function;
                    // Same force fields as the Force case, plus ProfileSlope. The loader reads
                    // them with the same optional rule for TargetForceMethod.
                    textWriter.WriteElementString("TargetForce", funcProfileForce.TargetForceConstant);
                    textWriter.WriteElementString("TargetForceMethod", funcProfileForce.TargetForceMethod.ToString());
                    textWriter.WriteElementString("RegisterForceIndex", funcProfileForce.RegisterForceIndex);
                    textWriter.WriteElementString("RegisterForceSubIndex", funcProfileForce.RegisterForceSubIndex);
                    textWriter.WriteElementString("ProfileSlope", funcProfileForce.ProfileSlope);
                    textWriter.WriteElementString("WaitMode", funcProfileForce.WaitMode.ToString());
                    break;
                case EFunctionType.Jump:
                    JumpFunction funcJump = (JumpFunction)function;
                    // Written with the same element names the loader requires for Jump: JumpType,
                    // InstructionNumber and LabelName.
                    textWriter.WriteElementString("JumpType", funcJump.JumpType.ToString());
                    textWriter.WriteElementString("InstructionNumber", funcJump.InstructionNumber.ToString());
                    textWriter.WriteElementString("LabelName", funcJump.LabelName);
                    break;

            }
        }

        /// <summary>
        /// Turns one Function element into a configured IComposerFunction. It reads the common
        /// attributes, maps Type to an EFunctionType, creates the object with
        /// FunctionFactory.Create, and fills its fields from child elements found with
        /// SelectSingleNode. It returns null only when the Type attribute could not be read; every
        /// other failure is thrown.
        /// </summary>
        private IComposerFunction GetFunctionFromNode(XmlNode functionNode, OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            IComposerFunction function = null;
            string sFunctionType = null;

            try
            {
                // Type is read before Comment, so a missing Comment still leaves sFunctionType set
                // and is reported. A missing Type, or a node with no attributes, leaves it null
                // and the node is skipped.
                sFunctionType = functionNode.Attributes["Type"].Value;
                var sComment = functionNode.Attributes["Comment"].Value;

                // Label is optional and defaults to the empty string.
                var sLabel = "";
                if (functionNode.Attributes["Label"] != null)
                {
                    sLabel = functionNode.Attributes["Label"].Value;
                }

                // Active is optional and defaults to true. A value that Convert.ToBoolean rejects
                // throws here, before the inner try, so it keeps its own FormatException message.
                var active = true;
                if (functionNode.Attributes["Active"] != null)
                {
                    active = Convert.ToBoolean(functionNode.Attributes["Active"].Value);
                }

                // Every failure inside this block, including an unknown type name, a missing
                // element (null from SelectSingleNode) or a bad enum or number, ends up as the
                // single message built below.
                try
                {
                    EFunctionType functionType = GetFunctionTypeFromString(sFunctionType);

                    // Only the Macro case needs a DataTransformer, so it is created inside that
                    // case.
                    DataTransformer dataTransformer;
                    switch (functionType)
                    {
                        case EFunctionType.Oscillation:
                            // Every case follows the same order: create through the factory, copy
                            // Comment, Active and Label, cast to the concrete class, then read
                            // that class's elements.
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            OscillationFunction functionDrv = (OscillationFunction)function;
                            // SelectSingleNode with a bare name matches a direct child element of
                            // functionNode only. The "Type" here is the child element, not the
                            // attribute.
                            functionDrv.OscillationType = (EOscillationType)Enum.Parse(typeof(EOscillationType), functionNode.SelectSingleNode("Type").InnerText);
                            functionDrv.AmplitudeConstant = functionNode.SelectSingleNode("Amplitude").InnerText;
                            functionDrv.FrequencyConstant = functionNode.SelectSingleNode("Frequency").InnerText;
                            break;
                        case EFunctionType.Force:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            ForceFunction funcForce = (ForceFunction)function;
                            funcForce.TargetForceConstant = functionNode.SelectSingleNode("TargetForce").InnerText;
                            // TargetForceMethod is optional. When it is absent, the method and
                            // both register fields keep the factory's values. When it is present,
                            // both register elements must also exist.
                            if (functionNode.SelectSingleNode("TargetForceMethod") != null)
                            {
                                funcForce.TargetForceMethod = (EForceFunctionTargetForce)Enum.Parse(typeof(EForceFunctionTargetForce), functionNode.SelectSingleNode("TargetForceMethod").InnerText);
                                funcForce.RegisterForceIndex = functionNode.SelectSingleNode("RegisterForceIndex").InnerText;
                                funcForce.RegisterForceSubIndex = functionNode.SelectSingleNode("RegisterForceSubIndex").InnerText;
                            }
                            // WaitMode is required even when TargetForceMethod is absent.
                            funcForce.WaitMode = (EForceFunctionWaitMode)Enum.Parse(typeof(EForceFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            break;
                        case EFunctionType.GetVariable:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            GetVariableFunction funcGetVar = (GetVariableFunction)function;
                            funcGetVar.Index = functionNode.SelectSingleNode("Index").InnerText;
                            funcGetVar.SubIndex = functionNode.SelectSingleNode("SubIndex").InnerText;
                            break;
                        case EFunctionType.Homing:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            HomingFunction funcHoming = (HomingFunction)function;
                            // Enum.Parse is case-sensitive by default, so the text must match a
                            // member name exactly, as ToString wrote it.
                            funcHoming.Method = (EHomingFunctionMethod)Enum.Parse(typeof(EHomingFunctionMethod), functionNode.SelectSingleNode("Method").InnerText);
                            funcHoming.Direction = (EHomingFunctionDirection)Enum.Parse(typeof(EHomingFunctionDirection), functionNode.SelectSingleNode("Direction").InnerText);
                            funcHoming.Switch = (EHomingFunctionSwitch)Enum.Parse(typeof(EHomingFunctionSwitch), functionNode.SelectSingleNode("Switch").InnerText);
                            funcHoming.HomeEdge = (EHomingFunctionEdge)Enum.Parse(typeof(EHomingFunctionEdge), functionNode.SelectSingleNode("HomeEdge").InnerText);
                            funcHoming.Acceleration = functionNode.SelectSingleNode("Acceleration").InnerText;
                            funcHoming.VelocityStopSearch = functionNode.SelectSingleNode("VelocityStopSearch").InnerText;
                            funcHoming.VelocityIndexSearch = functionNode.SelectSingleNode("VelocityIndexSearch").InnerText;
                            funcHoming.ForceEndstopDetection = functionNode.SelectSingleNode("ForceEndstopDetection").InnerText;
                            funcHoming.Timeout = functionNode.SelectSingleNode("Timeout").InnerText;
                            funcHoming.HomeOffset = functionNode.SelectSingleNode("HomeOffset").InnerText;
                            break;
                        case EFunctionType.If:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            IfFunction funcIf = (IfFunction)function;
                            // Most If elements are required, but ConditionMotor, ActionMotorThen
                            // and the six jump fields may be missing; those keep whatever the
                            // factory set.
                            funcIf.Condition = (EIfFunctionCondition)Enum.Parse(typeof(EIfFunctionCondition), functionNode.SelectSingleNode("Condition").InnerText);
                            funcIf.AnalogInput = (EIfFunctionAnalogInput)Enum.Parse(typeof(EIfFunctionAnalogInput), functionNode.SelectSingleNode("AnalogInput").InnerText);
                            funcIf.DigitalInput = (EIfFunctionDigitalInput)Enum.Parse(typeof(EIfFunctionDigitalInput), functionNode.SelectSingleNode("DigitalInput").InnerText);
                            funcIf.RegisterIfIndex = functionNode.SelectSingleNode("RegisterIfIndex").InnerText;
                            funcIf.RegisterIfSubIndex = functionNode.SelectSingleNode("RegisterIfSubIndex").InnerText;
                            funcIf.ConditionValue = (EIfFunctionConditionValue)Enum.Parse(typeof(EIfFunctionConditionValue), functionNode.SelectSingleNode("ConditionValue").InnerText);
                            funcIf.ConditionDigitalInput = (EIfFunctionConditionDigitalInput)Enum.Parse(typeof(EIfFunctionConditionDigitalInput), functionNode.SelectSingleNode("ConditionDigitalInput").InnerText);
                            // Absence is tested first because the element is optional; reading
                            // InnerText on a missing node would throw.
                            if (functionNode.SelectSingleNode("ConditionMotor") != null)
                            {
                                funcIf.ConditionMotor = (EIfFunctionMotorOptions)Enum.Parse(typeof(EIfFunctionMotorOptions), functionNode.SelectSingleNode("ConditionMotor").InnerText);
                            }
                            funcIf.Threshold = (EIFFunctionThreshold)Enum.Parse(typeof(EIFFunctionThreshold), functionNode.SelectSingleNode("Threshold").InnerText);
                            funcIf.ConstantCondition = functionNode.SelectSingleNode("ConstantCondition").InnerText;
                            funcIf.RegisterConditionIndex = functionNode.SelectSingleNode("RegisterConditionIndex").InnerText;
                            funcIf.RegisterConditionSubIndex = functionNode.SelectSingleNode("RegisterConditionSubIndex").InnerText;
                            funcIf.ActionThen = (EIfFunctionAction)Enum.Parse(typeof(EIfFunctionAction), functionNode.SelectSingleNode("ActionThen").InnerText);
                            if (functionNode.SelectSingleNode("ActionMotorThen") != null)
                            {
                                funcIf.ActionMotorThen = (EIfFunctionMotorActions)Enum.Parse(typeof(EIfFunctionMotorActions), functionNode.SelectSingleNode("ActionMotorThen").InnerText);
                            }
                            funcIf.MacroNumberThen = functionNode.SelectSingleNode("MacroNumberThen").InnerText;
                            funcIf.ActionElse = (EIfFunctionAction)Enum.Parse(typeof(EIfFunctionAction), functionNode.SelectSingleNode("ActionElse").InnerText);
                            funcIf.MacroNumberElse = functionNode.SelectSingleNode("MacroNumberElse").InnerText;
                            // Each jump field is checked separately, so a file may carry some of
                            // them and not others.
                            if (functionNode.SelectSingleNode("ThenJumpType") != null)
                            {
                                funcIf.ThenJumpType = (EIFFunctionJumpType)Enum.Parse(typeof(EIFFunctionJumpType), functionNode.SelectSingleNode("ThenJumpType").InnerText);
                            }
                            if (functionNode.SelectSingleNode("ThenLabelName") != null)
                            {
                                funcIf.ThenLabelName = functionNode.SelectSingleNode("ThenLabelName").InnerText;
                            }
                            if (functionNode.SelectSingleNode("ThenInstructionNumber") != null)
                            {
                                // Convert.ToUInt32 throws on text that is not a non-negative
                                // integer within the UInt32 range. For example, "-1" gives an
                                // OverflowException, which becomes the generic load message.
                                funcIf.ThenInstructionNumber = Convert.ToUInt32(functionNode.SelectSingleNode("ThenInstructionNumber").InnerText);
                            }
                            if (functionNode.SelectSingleNode("ElseJumpType") != null)
                            {
                                funcIf.ElseJumpType = (EIFFunctionJumpType)Enum.Parse(typeof(EIFFunctionJumpType), functionNode.SelectSingleNode("ElseJumpType").InnerText);
                            }
                            if (functionNode.SelectSingleNode("ElseLabelName")!=null)
                            {
                                funcIf.ElseLabelName = functionNode.SelectSingleNode("ElseLabelName").InnerText;
                            }
                            if (functionNode.SelectSingleNode("ElseInstructionNumber") != null)
                            {
                                funcIf.ElseInstructionNumber = Convert.ToUInt32(functionNode.SelectSingleNode("ElseInstructionNumber").InnerText);
                            }
                            break;
                        case EFunctionType.Macro:
                            // Created for this case only, because the Macro case is the only one
                            // that parses numbers through DataTransformer.
                            dataTransformer = new DataTransformer();

                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            MacroFunction funcMacro = (MacroFunction)function;
                            funcMacro.Action = (EMacroFunctionAction)Enum.Parse(typeof(EMacroFunctionAction), functionNode.SelectSingleNode("Action").InnerText);
                            // Both values go through getNumericValueU8, which matches the
                            // byte-sized fields as the names suggest. Any exception it raises
                            // becomes the generic load message.
                            funcMacro.MacroNumber = dataTransformer.getNumericValueU8(functionNode.SelectSingleNode("MacroNumber").InnerText);
                            funcMacro.NumRepetitions = dataTransformer.getNumericValueU8(functionNode.SelectSingleNode("NumRepetitions").InnerText);
                            break;
                        case EFunctionType.Motor:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            MotorFunction funcMotor = (MotorFunction)function;
                            // The element name comes from the same constant the writer uses, so it
                            // is <Position> within a Motor Function element.
                            funcMotor.Position = (EMotorPosition)Enum.Parse(typeof(EMotorPosition), functionNode.SelectSingleNode(sCProfilePositionTypeName).InnerText);
                            break;
                        case EFunctionType.Position:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            PositionFunction funcPosition = (PositionFunction)function;
                            // Reads the same seven elements that CreateFunctionPropertiesByType
                            // writes for Position, including the "TargetPositon" spelling.
                            funcPosition.Mode = (EPositionFunctionMethod)Enum.Parse(typeof(EPositionFunctionMethod), functionNode.SelectSingleNode("Mode").InnerText);
                            funcPosition.TargetPositonMethod = (EPositionFunctionTargetPositon)Enum.Parse(typeof(EPositionFunctionTargetPositon), functionNode.SelectSingleNode("TargetPositonMethod").InnerText);
                            funcPosition.TargetPositionConstant = functionNode.SelectSingleNode("TargetPositionConstant").InnerText;
                            funcPosition.RegisterPositionIndex = functionNode.SelectSingleNode("RegisterPositionIndex").InnerText;
                            funcPosition.RegisterPositionSubIndex = functionNode.SelectSingleNode("RegisterPositionSubIndex").InnerText;
                            funcPosition.SetpointMode = (EPositionFunctionSetPointMode)Enum.Parse(typeof(EPositionFunctionSetPointMode), functionNode.SelectSingleNode("SetpointMode").InnerText);
                            funcPosition.WaitMode = (EPositionFunctionWaitMode)Enum.Parse(typeof(EPositionFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            break;
                        case EFunctionType.SetOutput:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            SetOutputFunction funcSetOutput = (SetOutputFunction)function;
                            // All five output elements are required, whichever Output type is
                            // selected.
                            funcSetOutput.Output = (ESetOutputType)Enum.Parse(typeof(ESetOutputType), functionNode.SelectSingleNode("Output").InnerText);
                            funcSetOutput.DigitalOutput = (ESetOutputDigitalOutput)Enum.Parse(typeof(ESetOutputDigitalOutput), functionNode.SelectSingleNode("DigitalOutput").InnerText);
                            funcSetOutput.DigitalValue = (ESetOutputDigitalValue)Enum.Parse(typeof(ESetOutputDigitalValue), functionNode.SelectSingleNode("DigitalValue").InnerText);
                            funcSetOutput.AnalogOutput = (ESetOutputAnalogOutput)Enum.Parse(typeof(ESetOutputAnalogOutput), functionNode.SelectSingleNode("AnalogOutput").InnerText);
                            funcSetOutput.AnalogValue = functionNode.SelectSingleNode("AnalogValue").InnerText;
                            break;
                        case EFunctionType.SetVariable:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            SetVariableFunction funcSetVar = (SetVariableFunction)function;
                            funcSetVar.Index = functionNode.SelectSingleNode("Index").InnerText;
                            funcSetVar.SubIndex = functionNode.SelectSingleNode("SubIndex").InnerText;
                            // Operation and all ten operand selectors are required. A file that
                            // lacks any one of them fails to load this function.
                            funcSetVar.Operation = (ESetVariableOperationType)Enum.Parse(typeof(ESetVariableOperationType), functionNode.SelectSingleNode("Operation").InnerText);
                            funcSetVar.AddOperands = (ESetVariableAddOperands)Enum.Parse(typeof(ESetVariableAddOperands), functionNode.SelectSingleNode("AddOperands").InnerText);
                            funcSetVar.MultiplyOperands = (ESetVariableMultiplyOperands)Enum.Parse(typeof(ESetVariableMultiplyOperands), functionNode.SelectSingleNode("MultiplyOperands").InnerText);
                            funcSetVar.AndOperands = (ESetVariableAndOperands)Enum.Parse(typeof(ESetVariableAndOperands), functionNode.SelectSingleNode("AndOperands").InnerText);
                            funcSetVar.OrOperands = (ESetVariableOrOperands)Enum.Parse(typeof(ESetVariableOrOperands), functionNode.SelectSingleNode("OrOperands").InnerText);
                            funcSetVar.XorOperands = (ESetVariableXorOperands)Enum.Parse(typeof(ESetVariableXorOperands), functionNode.SelectSingleNode("XorOperands").InnerText);
                            funcSetVar.SubtractOperands = (ESetVariableSubtractOperands)Enum.Parse(typeof(ESetVariableSubtractOperands), functionNode.SelectSingleNode("SubtractOperands").InnerText);
                            funcSetVar.DivideOperands = (ESetVariableDivideOperands)Enum.Parse(typeof(ESetVariableDivideOperands), functionNode.SelectSingleNode("DivideOperands").InnerText);
                            funcSetVar.ShiftLeftOperands = (ESetVariableShiftLeftOperands)Enum.Parse(typeof(ESetVariableShiftLeftOperands), functionNode.SelectSingleNode("ShiftLeftOperands").InnerText);
                            funcSetVar.ShiftRightOperands = (ESetVariableShiftRightOperands)Enum.Parse(typeof(ESetVariableShiftRightOperands), functionNode.SelectSingleNode("ShiftRightOperands").InnerText);
                            funcSetVar.ComplementOperands = (ESetVariableComplementOperands)Enum.Parse(typeof(ESetVariableComplementOperands), functionNode.SelectSingleNode("ComplementOperands").InnerText);
                            funcSetVar.ConstantValue = functionNode.SelectSingleNode("ConstantValue").InnerText;
                            funcSetVar.Variable1Index = functionNode.SelectSingleNode("Variable1Index").InnerText;
                            funcSetVar.Variable1SubIndex = functionNode.SelectSingleNode("Variable1SubIndex").InnerText;
                            funcSetVar.Variable2Index = functionNode.SelectSingleNode("Variable2Index").InnerText;
                            funcSetVar.Variable2SubIndex = functionNode.SelectSingleNode("Variable2SubIndex").InnerText;
                            break;
                        case EFunctionType.Stop:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            StopFunction funcStop = (StopFunction)function;
                            // A Stop function stores only its Mode.
                            funcStop.Mode = (EStopFunctionMode)Enum.Parse(typeof(EStopFunctionMode), functionNode.SelectSingleNode("Mode").InnerText);
                            break;
                        case EFunctionType.Velocity:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            VelocityFunction funcVelocity = (VelocityFunction)function;
                            // All five velocity elements are required; there is no optional
                            // register block as in the force cases.
                            funcVelocity.TargetVelocityMethod = (EVelocityFunctionTargetVelocity)Enum.Parse(typeof(EVelocityFunctionTargetVelocity), functionNode.SelectSingleNode("TargetVelocityMethod").InnerText);
                            funcVelocity.TargetVelocityConstant = functionNode.SelectSingleNode("TargetVelocityConstant").InnerText;
                            funcVelocity.RegisterVelocityIndex = functionNode.SelectSingleNode("RegisterVelocityIndex").InnerText;
                            funcVelocity.RegisterVelocitySubIndex = functionNode.SelectSingleNode("RegisterVelocitySubIndex").InnerText;
                            funcVelocity.WaitMode = (EVelocityFunctionWaitMode)Enum.Parse(typeof(EVelocityFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            break;
                        case EFunctionType.Wait:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            WaitFunction funcWait = (WaitFunction)function;
                            // All fifteen Wait elements are required. ConditionInput is parsed as
                            // EWaitFunctionConditionDigitalOutput, the type of that property.
                            funcWait.WaitType = (EWaitFunctionType)Enum.Parse(typeof(EWaitFunctionType), functionNode.SelectSingleNode("WaitType").InnerText);
                            funcWait.Time = functionNode.SelectSingleNode("Time").InnerText;
                            funcWait.RegisterTimeIndex = functionNode.SelectSingleNode("RegisterTimeIndex").InnerText;
                            funcWait.RegisterTimeSubIndex = functionNode.SelectSingleNode("RegisterTimeSubIndex").InnerText;
                            funcWait.Condition = (EWaitFunctionCondition)Enum.Parse(typeof(EWaitFunctionCondition), functionNode.SelectSingleNode("Condition").InnerText);
                            funcWait.AnalogInput = (EWaitFunctionAnalogInput)Enum.Parse(typeof(EWaitFunctionAnalogInput), functionNode.SelectSingleNode("AnalogInput").InnerText);
                            funcWait.DigitalInput = (EWaitFunctionDigitalInput)Enum.Parse(typeof(EWaitFunctionDigitalInput), functionNode.SelectSingleNode("DigitalInput").InnerText);
                            funcWait.RegisterConditionIndex = functionNode.SelectSingleNode("RegisterConditionIndex").InnerText;
                            funcWait.RegisterConditionSubIndex = functionNode.SelectSingleNode("RegisterConditionSubIndex").InnerText;
                            funcWait.ConditionValue = (EWaitFunctionConditionValue)Enum.Parse(typeof(EWaitFunctionConditionValue), functionNode.SelectSingleNode("ConditionValue").InnerText);
                            funcWait.ConditionInput = (EWaitFunctionConditionDigitalOutput)Enum.Parse(typeof(EWaitFunctionConditionDigitalOutput), functionNode.SelectSingleNode("ConditionInput").InnerText);
                            funcWait.Threshold = (EWaitFunctionThreshold)Enum.Parse(typeof(EWaitFunctionThreshold), functionNode.SelectSingleNode("Threshold").InnerText);
                            funcWait.ConstantValue = functionNode.SelectSingleNode("ConstantValue").InnerText;
                            funcWait.RegisterValueIndex = functionNode.SelectSingleNode("RegisterValueIndex").InnerText;
                            funcWait.RegisterValueSubIndex = functionNode.SelectSingleNode("RegisterValueSubIndex").InnerText;
                            break;
                        case EFunctionType.ProfilePosition:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            ProfilePositionFunction funcProfilePosition = (ProfilePositionFunction)function;
                            // Uses the Position case's enum types, plus three profile strings for
                            // velocity, acceleration and deceleration.
                            funcProfilePosition.Mode = (EPositionFunctionMethod)Enum.Parse(typeof(EPositionFunctionMethod), functionNode.SelectSingleNode("Mode").InnerText);
                            funcProfilePosition.TargetPositonMethod = (EPositionFunctionTargetPositon)Enum.Parse(typeof(EPositionFunctionTargetPositon), functionNode.SelectSingleNode("TargetPositonMethod").InnerText);
                            funcProfilePosition.TargetPositionConstant = functionNode.SelectSingleNode("TargetPositionConstant").InnerText;
                            funcProfilePosition.RegisterPositionIndex = functionNode.SelectSingleNode("RegisterPositionIndex").InnerText;
                            funcProfilePosition.RegisterPositionSubIndex = functionNode.SelectSingleNode("RegisterPositionSubIndex").InnerText;
                            funcProfilePosition.ProfileVelocity = functionNode.SelectSingleNode("ProfileVelocity").InnerText;
                            funcProfilePosition.ProfileAcceleration = functionNode.SelectSingleNode("ProfileAcceleration").InnerText;
                            funcProfilePosition.ProfileDeceleration = functionNode.SelectSingleNode("ProfileDeceleration").InnerText;
                            funcProfilePosition.SetpointMode = (EPositionFunctionSetPointMode)Enum.Parse(typeof(EPositionFunctionSetPointMode), functionNode.SelectSingleNode("SetpointMode").InnerText);
                            funcProfilePosition.WaitMode = (EPositionFunctionWaitMode)Enum.Parse(typeof(EPositionFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            break;
                        case EFunctionType.ProfileVelocity:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            ProfileVelocityFunction funcProfileVelocity = (ProfileVelocityFunction)function;
                            // Matches the Velocity case, plus ProfileAcceleration and
                            // ProfileDeceleration, all required.
                            funcProfileVelocity.TargetVelocityMethod = (EVelocityFunctionTargetVelocity)Enum.Parse(typeof(EVelocityFunctionTargetVelocity), functionNode.SelectSingleNode("TargetVelocityMethod").InnerText);
                            funcProfileVelocity.TargetVelocityConstant = functionNode.SelectSingleNode("TargetVelocityConstant").InnerText;
                            funcProfileVelocity.RegisterVelocityIndex = functionNode.SelectSingleNode("RegisterVelocityIndex").InnerText;
                            funcProfileVelocity.RegisterVelocitySubIndex = functionNode.SelectSingleNode("RegisterVelocitySubIndex").InnerText;
                            funcProfileVelocity.ProfileAcceleration = functionNode.SelectSingleNode("ProfileAcceleration").InnerText;
                            funcProfileVelocity.ProfileDeceleration = functionNode.SelectSingleNode("ProfileDeceleration").InnerText;
                            funcProfileVelocity.WaitMode = (EVelocityFunctionWaitMode)Enum.Parse(typeof(EVelocityFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            break;
                        case EFunctionType.ProfileForce:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            ProfileForceFuncion funcProfileForce = (ProfileForceFuncion)function;
                            funcProfileForce.TargetForceConstant = functionNode.SelectSingleNode("TargetForce").InnerText;
                            // Same optional register block as the Force case, followed by the
                            // required ProfileSlope and WaitMode.
                            if (functionNode.SelectSingleNode("TargetForceMethod") != null)
                            {
                                funcProfileForce.TargetForceMethod = (EForceFunctionTargetForce)Enum.Parse(typeof(EForceFunctionTargetForce), functionNode.SelectSingleNode("TargetForceMethod").InnerText);
                                funcProfileForce.RegisterForceIndex = functionNode.SelectSingleNode("RegisterForceIndex").InnerText;
                                funcProfileForce.RegisterForceSubIndex = functionNode.SelectSingleNode("RegisterForceSubIndex").InnerText;
                            }
                            funcProfileForce.ProfileSlope = functionNode.SelectSingleNode("ProfileSlope").InnerText;
                            funcProfileForce.WaitMode = (EForceFunctionWaitMode)Enum.Parse(typeof(EForceFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            break;
                        case EFunctionType.Jump:
                            function = FunctionFactory.Create(functionType, valuesDelegate, mc);
                            function.Comment = sComment;
                            function.Active = active;
                            function.Label = sLabel;

                            JumpFunction funcJump = (JumpFunction)function;
                            funcJump.JumpType = (EJumpFunctionType)Enum.Parse(typeof(EJumpFunctionType), functionNode.SelectSingleNode("JumpType").InnerText);
                            // InstructionNumber is required here, unlike the If jump fields, and
                            // must parse as a UInt32.
                            funcJump.InstructionNumber = Convert.ToUInt32(functionNode.SelectSingleNode("InstructionNumber").InnerText);
                            funcJump.LabelName = functionNode.SelectSingleNode("LabelName").InnerText;
                            break;
                        default:
                            // An EFunctionType with no case reaches this point, but the catch
                            // below replaces this text with the generic "Unable to load" message.
                            throw new Exception("Function type not supported");
                    }
                }
                catch (Exception)
                {
                    // The type string is appended directly to "Function" with no space. For
                    // example, Type "PositionSimple" reports "Unable to load
                    // PositionSimpleFunction".
                    throw new Exception("Unable to load " + sFunctionType + "Function");
                }
            }
            catch (Exception exc)
            {
                // A null sFunctionType means the Type attribute itself could not be read. That
                // exception is discarded and null is returned, so LoadComposerFile skips the node.
                if (sFunctionType != null)
                {
                    // Only the message is passed on; LoadComposerFile then adds the macro number
                    // to it.
                    throw new Exception(exc.Message);
                }
            }
            // Null on a swallowed failure; otherwise the fully populated function.
            return function;
        }

        /// <summary>
        /// Maps a Type attribute string to EFunctionType. The six constants are matched exactly
        /// first; any other string has its spaces removed and is parsed as an enum member name.
        /// </summary>
        private EFunctionType GetFunctionTypeFromString(String sFuntionType)
        {
            EFunctionType eFunctionType;
            string sTypeStripped;

            try
            {
                // C# string switches compare ordinally, so "position" does not match "Position"
                // and falls through to Enum.Parse.
                switch (sFuntionType)
                {
                    case sCProfilePositionTypeName:
                        eFunctionType = EFunctionType.ProfilePosition;
                        break;
                    case sCProfileVelocityTypeName:
                        eFunctionType = EFunctionType.ProfileVelocity;
                        break;
                    case sCProfileForceTypeName:
                        eFunctionType = EFunctionType.ProfileForce;
                        break;
                    case sCPositionTypeName:
                        eFunctionType = EFunctionType.Position;
                        break;
                    case sCVelocityTypeName:
                        eFunctionType = EFunctionType.Velocity;
                        break;
                    case sCForceTypeName:
                        eFunctionType = EFunctionType.Force;
                        break;
                    default:
                        // Spaces are removed before parsing. For example, "Set Output" becomes
                        // "SetOutput" and parses to EFunctionType.SetOutput. Enum.Parse is
                        // case-sensitive, so "setoutput" fails.
                        sTypeStripped = sFuntionType.Replace(" ", "");
                        // Names that equal a constant never reach here, so "Position" can never
                        // parse to EFunctionType.Position.
                        eFunctionType = (EFunctionType)Enum.Parse(typeof(EFunctionType), sTypeStripped);
                        break;
                }
            }
            catch (Exception)
            {
                // Unknown names, and the NullReferenceException from Replace on a null string,
                // both end up as this one message.
                throw new Exception("ComposerMacroFileSerializer.GetFuntionTypeFromString: Unable to determine function type");
            }
            return eFunctionType;
        }

        /// <summary>
        /// The inverse of GetFunctionTypeFromString. The six profile and simple types get their
        /// file names from the constants, and every other type is written by its enum member name.
        /// </summary>
        private string GetFunctionTypeToString(EFunctionType functionType)
        {
            string sTypeReturned = "";

            // The explicit cases must come first. Otherwise EFunctionType.Position would be
            // written as "Position" and load back as ProfilePosition.
            switch (functionType)
            {
                case EFunctionType.ProfilePosition:
                    sTypeReturned = sCProfilePositionTypeName;
                    break;
                case EFunctionType.ProfileVelocity:
                    sTypeReturned = sCProfileVelocityTypeName;
                    break;
                case EFunctionType.ProfileForce:
                    sTypeReturned = sCProfileForceTypeName;
                    break;
                case EFunctionType.Position:
                    sTypeReturned = sCPositionTypeName;
                    break;
                case EFunctionType.Velocity:
                    sTypeReturned = sCVelocityTypeName;
                    break;
                case EFunctionType.Force:
                    sTypeReturned = sCForceTypeName;
                    break;
                default:
                    // Enum member names contain no spaces, so GetFunctionTypeFromString parses
                    // this text straight back to the same value.
                    sTypeReturned = functionType.ToString();
                    break;
            }
            return sTypeReturned;
        }
    }
}
