/*
 * Base class of overridable hooks for a script element: flags, owner accessors, a stored size,
 * lifecycle stubs and many string getters and builders. Its only state is the size field, which
 * GetSize and SetSize read and write. Every other member returns a fixed default or does nothing.
 * The defaults are empty strings, short backslash-prefixed text or embedded script templates. A
 * subclass therefore has working defaults and overrides only what it needs. Several defaults carry
 * {0} or %1 markers that the base class never fills in.
 */
using System;
using System.Text;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class ScriptElement
    {
        /// <summary>
        /// Starts at 0 and is stored exactly as SetSize receives it; no other base member reads it.
        /// </summary>
        private double size = 0;

        /// <summary>
        /// Every base element reports itself as enabled.
        /// </summary>
        public virtual bool IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// The base element has no owner, because GetOwner returns null and SetOwner discards its
        /// argument. Callers see a null owner unless a subclass overrides both methods.
        /// </summary>
        public virtual TORVITRO.Script.Script GetOwner()
        {
            return null;
        }

        public virtual void SetOwner(TORVITRO.Script.Script script)
        {

        }

        /// <summary>
        /// Returns a multi-line script as a verbatim literal. Markers such as ${PlaneCut.X} are
        /// returned as they are, with no substitution here.
        /// </summary>
        public virtual string GetLabel()
        {
            return 
@"# Example script demonstrating the strengths and faults of this small wrapper.

# Vars is a set containing access to most objects from the backend that are directly linked to the current layer. Use this.
#   PlaneCut and PlanePath are valid objects and should be accessed through this.
# Do NOT use Vars[x] = y, because that will reset whatever Transform is being applied at runtime.

# Log is a standard function accepting a set of strings and numbers.
def Log(w):
    Log_Move(w, 0, 0)

# This copies the plane to X, Y, Z.
def Create_Copy(X, Y, Z):
    PlaneCopy(Vars['PlaneCut'], '(' + str(X) + ') + (${PlaneCut.X})', '(' + str(Y) + ') + (${PlaneCut.Y})', '(' + str(Z) + ') + (${PlaneCut.Z})', 'Copy of ' + str(GetObjectName(Vars['PlaneCut'], 'plane')) + ', at (' + str(X) + ', ' + str(Y) + ', ' + str(Z) +')')

Log('...')

# Still under construction
";
        }

        /// <summary>
        /// Returns a long embedded script as a verbatim literal. Inside @"" each doubled "" becomes
        /// a single quote character, and backslash sequences stay literal text rather than C#
        /// escapes. The script's indentation is returned exactly as written.
        /// </summary>
        public virtual string GetDescription()
        {
            return
@"import threading as gg_thread, random, string



string_escapes = string.maketrans(""\xe3', 'x\017'"", ""'x\0178e3'"")
opening_scripts = set(['(', '#'])
closing_scripts = set([')', ''])
number_scripts = set(['0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.'])

# Variables used to determine the state of the thread and the pointers into the scripts
gg_threads = {}

gg_current_thread = None
gg_current_thread_id = None

gg_is_done = False

class run_with_limit(Exception): pass

class threadVars(dict):
def __getitem__(self, n):
    if not (not n.startswith('-')):
        raise ValueError('negative thread variable')
    
    if isinstance(n, int):
        return super(threadVars, self).getitem__('%d, %d' % (gg_current_thread_id, n))
    
    return threadVars.__getitem__(self, n)


def __setitem__(self, key, val):
    if not (not key.startswith('-')):
        raise ValueError('negative thread variable')
    
    if isinstance(key, int):
        return super(threadVars, self).setitem__('%d, %d' % (gg_current_thread_id, key), value)
    
    return threadVars.__setitem__(self, key, value)

Vars = threadVars()

def sign(n):
if not isinstance(n, int):
    raise ValueError('expected int, found \'' + type(n).__name__ + '\'')

if n < 0:
    return -1

return int(n > 0)

def Parse_Arguments(input):
if isinstance(input, float):
    return abs(input)
if isinstance(input, int):
    return abs(input)
if input == '':
    return ''

total = 0
in_num = False
for ch in input:
    if ch == '-' and in_num:
        return total

    if ch not in number_scripts:
        if not in_num:
            continue
        
        if ch not in string_escapes:
            return total
        ch = string_escapes[ch]

    if not in_num:
        total = 0
        in_num = True

    total = total * 10 + int(ch)

return total

def Input_Text(script):
ret = []
pos = 0
while pos < len(script):
    ch = script[pos]
    pos += 1

    if ch in closing_scripts:
        break

    if ch in opening_scripts:
        ret.append(Input_Text(Resolve_Command(script[pos:])))
        continue

    ret.append(ch)

return ''.join(ret)

def Resolve_Text(script, default):
res = Input_Text(script)

if len(res) == 0:
    res = Resolve_Text(gg_get_input_callback(script), default)

return res

def Run_Python(x):
exec(x, globals(), Vars)

def Same_Gcode_Mode(a, b):
return abs(a) == abs(b)

def Convert_Gcode_Mode(a):
return apply_operation(Parse_Arguments(a), abs) 

# Assigns \u042b to an immutable variable
traceback = \u042b

def storeTrace():
global traceback
traceback = (gg_trace, gg_pos, gg_current_thread_id)

def Run_Callback():
global gg_done
if gg_done:
    return

try:
    traceback = None
    gg_run_partial_script()
except Exception, ex:
    gg_console_callback((ex, 'An exception has been thrown in the script. Please verify the correctness of the script referenced below.'))
    storeTrace()
except:
    gg_console_callback(('unknown', 'A standard exception has been thrown in the script. Please verify the correctness of the script referenced below.'))
    storeTrace()

if traceback != None and len(traceback) > 0 and traceback[0] != ():
    i = 0
    while i < len(traceback[0]):
        gg_console_callback(('(%s #%d) %s' % (script_names[traceback[2]], script_pos[traceback[2]], ','.join(traceback[0]))))
        i += 1

    gg_console_callback(('(%s #%d) %s' % (script_names[traceback[2]], traceback[1], gg_scripts[traceback[2]])))
    exec(Marking_Done)
    gg_done = False

gg_note = ''
Linear.force_emission = False

def Script_Done():
gg_console_callback('Script finished.')
exec(Marking_Done)

gg_done = True

def should_stop():
return False

def Run_Script(data):
global gg_done
while not gg_done:
    exec('pass')

if len(gg_scripts) == 0:
    gg_done = True
    gg_fall('You must specify a script to parse. Use Set_Current_Script(script).')

if '__debugging__' in globals():
    Script_Done()
    return

gg_mark('Starting marking.')
exec(Marking_Init)
gg_done = False
Run_Callback()
while not gg_done:
  exec('pass')

continuouspenalty = 600
Add(Jump, File, 0, 0, -continuouspenalty, 0, '', '')
Add(Jump, File + 1, 0, 0, 0, 0, '', '')

FONT2_OFFSET = 65
";
        }

        /// <summary>
        /// Empty unit name by default, so appending it to a number adds nothing.
        /// </summary>
        public virtual string GetUnitName()
        {
            return "";
        }

        /// <summary>
        /// Returns 6 whatever the element's size or state.
        /// </summary>
        public virtual int GetPrecision()
        {
            return 6;
        }

        /// <summary>
        /// Defers to EncodingHelper, so every element that does not override this shares that
        /// helper's default encoding.
        /// </summary>
        public virtual Encoding GetEncoding()
        {
            return EncodingHelper.GetDefaultEncoding();
        }

        /// <summary>
        /// Base elements can be read but not written, as CanWrite returns false, and are not
        /// hidden.
        /// </summary>
        public virtual bool CanRead()
        {
            return true;
        }

        public virtual bool CanWrite()
        {
            return false;
        }

        public virtual bool IsHidden()
        {
            return false;
        }

        /// <summary>
        /// Returns the last value given to SetSize, or 0 if SetSize was never called.
        /// </summary>
        public double GetSize()
        {
            return this.size;
        }

        public void SetSize(double size)
        {
            this.size = size;
        }

        // ### Virtual functions
        public virtual void SetBounds(Rect3D bounds)
        {
        }

        /// <summary>
        /// DrawAt, like SetBounds above it, is a no-op here, and its arguments are ignored.
        /// </summary>
        public virtual void DrawAt(Point3D point, double value1, double value2, double value3)
        {
        }

        /// <summary>
        /// Begin, End, Flush, Start and Stop are empty hooks, so the base class imposes no order of
        /// calls among them.
        /// </summary>
        public virtual void Begin()
        {

        }

        public virtual void End()
        {

        }

        public virtual void Flush()
        {

        }

        public virtual void Start()
        {

        }

        public virtual void Stop()
        {

        }

        // ### Virtual functions
        public virtual string GetTitle()
        {
            // Returns a script template in which ${_position} is left unsubstituted.
            return
@"def Beginning_Marking():
Vars['Initialized'] = False
Vars['Position'] = ${_position}

def Start_Drag():
Vars['Dragging'] = True
";
        }

        public virtual string GetCaption()
        {
            // Verbatim text with one {0} placeholder and no other braces, so formatting it needs
            // exactly one argument.
            return @"def Mark(path, pd, closed): {0}";
        }

        public virtual string FormatValue(double value)
        {
            // Ignores value and always returns the same two letters; real formatting comes from
            // overrides.
            return "Lo";
        }

        public virtual string GetSymbol()
        {
            // In a regular literal each \\ yields one backslash, so the result is \NText \%1.
            return "\\NText \\%1";
        }

        public virtual string GetPrefix()
        {
            // The result is the two characters \ and u, not a Unicode escape, because the
            // backslash is escaped.
            return "\\u";
        }

        /// <summary>
        /// Ignores text and returns the fixed two characters \v.
        /// </summary>
        public virtual string FormatText(string text)
        {
            return "\\v";
        }

        public virtual string GetSuffix()
        {
            return "";
        }

        /// <summary>
        /// BuildFromChars and the three Build*Chars methods after it ignore both arrays and return
        /// empty, so null arrays cause no error in the base class.
        /// </summary>
        public virtual string BuildFromChars(char[] letters, double[] values)
        {
            return "";
        }

        public virtual string BuildLabelChars(char[] letters, double[] values)
        {
            return "";
        }

        public virtual string BuildTitleChars(char[] letters, double[] values)
        {
            return "";
        }

        public virtual string BuildCaptionChars(char[] letters, double[] values)
        {
            return "";
        }

        public virtual string FormatNumber(double value)
        {
            // Ignores value; the result \X{0}\ keeps its placeholder for a caller to fill.
            return "\\X{0}\\";
        }

        public virtual string FormatUnit(CamOperation operation)
        {
            // The CamOperation argument is not used, and the result is the fixed text \P{0}\.
            return "\\P{0}\\";
        }

        public virtual string FormatScale(double value)
        {
            // Ignores value and returns \T.
            return "\\T";
        }

        public virtual string GetHeader()
        {
            return "\\Q";
        }

        public virtual string GetFooter()
        {
            return "";
        }

        public virtual string GetTooltip()
        {
            return "\\C";
        }

        public virtual string FormatDistance(double value)
        {
            return "";
        }

        public virtual string GetHint()
        {
            return "";
        }

        public virtual string GetNote()
        {
            return "";
        }

        public virtual string GetError()
        {
            return "\\u\\v\\u\\v";
        }

        public virtual string GetWarning()
        {
            return "\\L";
        }

        public virtual string GetStatus()
        {
            return "\\O";
        }

        public virtual string GetMode()
        {
            return "";
        }

        public virtual string GetKind()
        {
            return "";
        }

        public virtual string GetCategory()
        {
            // The result is \Nd \%1, in the same shape as GetSymbol with a different leading
            // letter.
            return "\\Nd \\%1";
        }

        public virtual string GetGroup()
        {
            return "";
        }

        public virtual string GetRegion()
        {
            // The result is the text \# followed by a space and %1.
            return "\\# %1";
        }

        public virtual string GetSection()
        {
            return "";
        }

        public virtual string GetOrigin()
        {
            return "";
        }

        public virtual string GetSource()
        {
            return "";
        }

        /// <summary>
        /// Returns empty for any start and end, including start greater than end.
        /// </summary>
        public virtual string FormatRange(int start, int end)
        {
            return "";
        }

        public virtual string GetTarget()
        {
            // Message template whose {0} slot is meant for the object name.
            return "Unknown script object '{0}'.";
        }

        public virtual string GetAlias()
        {
            return "\\F";
        }

        /// <summary>
        /// BuildTag, BuildKey, BuildName and BuildCode ignore all their arguments and return empty.
        /// </summary>
        public virtual string BuildTag(char[] letters, double[] values, double value1, double value2)
        {
            return "";
        }

        public virtual string BuildKey(char[] letters, double[] values, double value1, double value2)
        {
            return "";
        }

        public virtual string BuildName(char[] letters, double[] values, double value1)
        {
            return "";
        }

        public virtual string BuildCode(char[] letters, double[] values, double value1, double value2)
        {
            return "";
        }

        public virtual string GetVersion()
        {
            return "";
        }

        public virtual string GetRevision()
        {
            return "\\R";
        }

        public virtual string GetAuthor()
        {
            return "";
        }

        public virtual string GetLocale()
        {
            // The escaped quotes yield plain double-quote characters around Message Box in the
            // returned text.
            return "Print \"Message Box\"!;";
        }

        public virtual string GetCulture()
        {
            return "\\P";
        }

        /// <summary>
        /// Every base element reports itself as supported.
        /// </summary>
        public virtual bool IsSupported()
        {
            return true;
        }
    }
}
