/*
 * Writes JSON text to a TextWriter one token at a time, keeping a stack of WriterContext entries:
 * one for each open array or object, over a bottom entry for the top level. Every value writer
 * follows the same four steps. DoValidation checks the position, PutValueStart writes the comma
 * and indentation, the token is written, and PutValueEnd counts the value and marks the document
 * finished once a value completes at the top level. WriteArrayStart and WriteObjectStart push a
 * context and widen the indentation. Their end methods pop it and count the closed container as
 * one value of the enclosing context. Inside an object, WritePropertyName must come before each
 * value, and Reset returns the writer to an empty top level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FENNERA.LitJson
{
  /// <summary>
  /// Streams JSON text: objects, arrays and values are written in order and the writer checks
  /// that property names and values alternate inside objects.
  /// </summary>
  public class JsonWriter
  {
    /// <summary>
    /// State of one nesting level: Count is the number of values completed in it, and inside an
    /// object ExpectingValue is true between a property name and its value.
    /// </summary>
    private class WriterContext
    {
      public int Count;
      public bool InArray;
      public bool InObject;
      public bool ExpectingValue;
    }

    /// <summary>
    /// Invariant formatting keeps number text independent of the machine's culture, so 1.5 is
    /// always written "1.5" and never "1,5".
    /// </summary>
    private static readonly NumberFormatInfo number_format = NumberFormatInfo.InvariantInfo;

    /// <summary>
    /// The top of this stack is always the same object as context; every push and pop updates both
    /// together.
    /// </summary>
    private readonly Stack<WriterContext> ctx_stack = new Stack<WriterContext> ();
    private WriterContext context;
    /// <summary>
    /// Set once a value completes with only the bottom context left; while Validate is on, any
    /// later write then throws until Reset.
    /// </summary>
    private bool has_reached_end;
    /// <summary>
    /// Spaces for the current depth, growing by IndentValue for each open array or object.
    /// </summary>
    private int indentation;
    private readonly TextWriter writer;

    /// <summary>
    /// Indents nested values and puts each member on its own line.
    /// </summary>
    public bool PrettyPrint { get; set; }

    /// <summary>
    /// Spaces per nesting level when PrettyPrint is on.
    /// </summary>
    public int IndentValue { get; set; } = 4;

    /// <summary>
    /// When on (the default), a value outside an array or object position throws.
    /// </summary>
    public bool Validate { get; set; } = true;

    /// <summary>
    /// When on (the default), characters outside printable ASCII are written as \uXXXX.
    /// </summary>
    public bool EscapeUnicode { get; set; } = true;

    public TextWriter TextWriter => writer;

    /// <summary>
    /// With no writer given, a StringWriter collects the output, so ToString can return it.
    /// </summary>
    public JsonWriter () : this (new StringWriter (CultureInfo.InvariantCulture)) { }

    public JsonWriter (StringBuilder sb) : this (new StringWriter (sb, CultureInfo.InvariantCulture)) { }

    public JsonWriter (TextWriter writer)
    {
      this.writer = writer ?? throw new ArgumentNullException (nameof (writer));
      // Reset builds the bottom context that every write relies on, so it must run before the
      // first token.
      Reset ();
    }

    public void Reset ()
    {
      has_reached_end = false;
      ctx_stack.Clear ();
      context = new WriterContext ();
      ctx_stack.Push (context);
      indentation = 0;
      // For a StringWriter the buffered text is also emptied; any other writer keeps what it has
      // already received.
      if (writer is StringWriter sw)
        sw.GetStringBuilder ().Clear ();
    }

    public override string ToString ()
    {
      // Only a StringWriter holds the text it was given; any other writer has already taken the
      // output, so an empty string is returned.
      return writer is StringWriter ? writer.ToString () : String.Empty;
    }

    /// <summary>
    /// isProperty is true for a property name. A name is allowed only in an object with no value
    /// pending, and a value in an object only right after a name. For example, "{" then "a" then 1
    /// passes, but "{" then 1 throws "Expected a property".
    /// </summary>
    private void DoValidation (bool isProperty)
    {
      if (!Validate)
        return;
      if (has_reached_end)
        throw new JsonException ("A complete JSON symbol has already been written");
      if (isProperty) {
        if (!context.InObject || context.ExpectingValue)
          throw new JsonException ("Can't add a property here");
      } else if (context.InObject && !context.ExpectingValue) {
        throw new JsonException ("Expected a property");
      }
    }

    private void NewLine ()
    {
      if (PrettyPrint)
        writer.Write ('\n');
    }

    private void Indent ()
    {
      if (PrettyPrint)
        writer.Write (new string (' ', indentation));
    }

    /// <summary>
    /// Writes the separator and indentation that come before a value in the current context.
    /// </summary>
    private void PutValueStart ()
    {
      // Only arrays write their separator here; in an object WritePropertyName has already written
      // the comma, newline and indent, so the value follows the colon directly.
      if (context.InArray) {
        if (context.Count > 0)
          writer.Write (',');
        NewLine ();
        Indent ();
      }
    }

    private void PutValueEnd ()
    {
      // Clearing this makes the next write in the same object need a new property name.
      if (context.InObject)
        context.ExpectingValue = false;
      context.Count++;
      // Only the bottom context remaining means this value was the whole document.
      if (ctx_stack.Count == 1)
        has_reached_end = true;
    }

    private void PutString (string str)
    {
      writer.Write ('"');
      foreach (char c in str) {
        switch (c) {
          case '"': writer.Write ("\\\""); break;
          case '\\': writer.Write ("\\\\"); break;
          case '\n': writer.Write ("\\n"); break;
          case '\r': writer.Write ("\\r"); break;
          case '\t': writer.Write ("\\t"); break;
          case '\b': writer.Write ("\\b"); break;
          case '\f': writer.Write ("\\f"); break;
          default:
            if (c < 32 || (EscapeUnicode && c > 126))
              writer.Write ("\\u" + ((int) c).ToString ("x4", number_format));
            else
              writer.Write (c);
            break;
        }
      }
      writer.Write ('"');
    }

    private void PutRaw (string text)
    {
      DoValidation (false);
      PutValueStart ();
      writer.Write (text);
      PutValueEnd ();
    }

    public void Write (bool boolean)
    {
      PutRaw (boolean ? "true" : "false");
    }

    public void Write (decimal number)
    {
      // Decimals keep their scale, so 1.50m is written as 1.50.
      PutRaw (Convert.ToString (number, number_format));
    }

    /// <summary>
    /// Whole numbers keep a ".0" so that they read back as doubles.
    /// </summary>
    public void Write (double number)
    {
      // JSON has no NaN or Infinity, so those are written as null.
      if (double.IsNaN (number) || double.IsInfinity (number)) {
        PutRaw ("null");
        return;
      }
      // "R" gives round-trip text. For example, 3.0 gives "3", which becomes "3.0", while 1E+20
      // keeps its exponent and gets no suffix.
      string str = number.ToString ("R", number_format);
      if (str.IndexOf ('.') == -1 && str.IndexOf ('E') == -1 && str.IndexOf ('e') == -1)
        str += ".0";
      PutRaw (str);
    }

    public void Write (float number)
    {
      // Widening to double keeps the float's exact binary value, so a float such as 0.1f can be
      // written with extra digits.
      Write ((double) number);
    }

    public void Write (int number)
    {
      PutRaw (number.ToString (number_format));
    }

    public void Write (long number)
    {
      PutRaw (number.ToString (number_format));
    }

    public void Write (ulong number)
    {
      PutRaw (number.ToString (number_format));
    }

    public void Write (string str)
    {
      DoValidation (false);
      PutValueStart ();
      // A null string writes the literal null, without quotes.
      if (str == null)
        writer.Write ("null");
      else
        PutString (str);
      PutValueEnd ();
    }

    public void WriteArrayStart ()
    {
      DoValidation (false);
      PutValueStart ();
      writer.Write ('[');
      // Indentation grows now, so the array's elements indent one level deeper than its bracket.
      context = new WriterContext { InArray = true };
      ctx_stack.Push (context);
      indentation += IndentValue;
    }

    public void WriteArrayEnd ()
    {
      if (Validate && (!context.InArray || has_reached_end))
        throw new JsonException ("Can't close an array here");
      // Count must be read before the pop, since afterwards context is the parent's.
      bool empty = context.Count == 0;
      ctx_stack.Pop ();
      context = ctx_stack.Peek ();
      indentation -= IndentValue;
      // The closing bracket goes on its own line at the parent's indentation; an empty array stays
      // "[]" on one line.
      if (!empty) {
        NewLine ();
        Indent ();
      }
      writer.Write (']');
      // PutValueEnd now runs on the parent context, so the whole array counts as one of its
      // values; closing at the top level finishes the document.
      PutValueEnd ();
    }

    public void WriteObjectStart ()
    {
      DoValidation (false);
      PutValueStart ();
      writer.Write ('{');
      context = new WriterContext { InObject = true };
      ctx_stack.Push (context);
      indentation += IndentValue;
    }

    public void WriteObjectEnd ()
    {
      // Closing right after a property name is refused as well, which stops output such as {"a":}.
      if (Validate && (!context.InObject || context.ExpectingValue || has_reached_end))
        throw new JsonException ("Can't close an object here");
      bool empty = context.Count == 0;
      ctx_stack.Pop ();
      context = ctx_stack.Peek ();
      indentation -= IndentValue;
      if (!empty) {
        NewLine ();
        Indent ();
      }
      writer.Write ('}');
      PutValueEnd ();
    }

    public void WritePropertyName (string propertyName)
    {
      DoValidation (true);
      // Count holds completed values, so from the second property on a comma goes first. With
      // PrettyPrint and IndentValue 4, the second name starts a new line with four spaces: ,\n
      // "b": 2.
      if (context.Count > 0)
        writer.Write (',');
      NewLine ();
      Indent ();
      // A null name is written as an empty string.
      PutString (propertyName ?? "");
      writer.Write (PrettyPrint ? ": " : ":");
      // This lets DoValidation accept exactly one value or container next.
      context.ExpectingValue = true;
    }
  }
}
