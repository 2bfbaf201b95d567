/*
 * Turns JSON text into a stream of tokens, one per call to Read. It uses a one-character lookahead
 * over a TextReader and a stack of open object and array contexts. Read skips whitespace and
 * comments, then checks commas, closers and property names against the expect_name, after_value
 * and expect_value flags. It then reads a string, literal or number based on the first character.
 * FinishValue sets end_of_json once the top-level value closes, so later Read calls return false
 * without reading further input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FENNERA.LitJson
{
  /// <summary>
  /// Pull reader over JSON text: each Read moves to the next token and sets Token and Value.
  /// Numbers come as Int when they fit an int, Long when they fit a long, else Double.
  /// </summary>
  public class JsonReader
  {
    private readonly TextReader reader;
    private readonly Stack<Condition> ctx_stack = new Stack<Condition> ();
    /// <summary>
    /// Counts consumed characters only, and is used in error messages.
    /// </summary>
    private int position;
    /// <summary>
    /// -2 means nothing is buffered; it cannot clash with -1, which TextReader.Read returns at end
    /// of input.
    /// </summary>
    private int peeked = -2;
    /// <summary>
    /// Set when the next token must be a quoted property name, such as after '{' or after a comma
    /// inside an object.
    /// </summary>
    private bool expect_name;
    /// <summary>
    /// Set when a value has just ended inside a container, so a comma or a closer must come next.
    /// </summary>
    private bool after_value;
    /// <summary>
    /// Set after a name and its colon, so a closer such as in {"a":} is rejected until a value
    /// arrives.
    /// </summary>
    private bool expect_value;
    private bool end_of_json;

    public bool AllowComments { get; set; } = true;
    public bool AllowSingleQuotedStrings { get; set; } = true;
    /// <summary>
    /// When on (the default), object members with no matching field or property are skipped.
    /// </summary>
    public bool SkipNonMembers { get; set; } = true;
    public bool EndOfInput { get; private set; }
    public bool EndOfJson => end_of_json;
    public JsonToken Token { get; private set; }
    public object Value { get; private set; }

    public JsonReader (string json_text) : this (new StringReader (json_text ?? "")) { }

    public JsonReader (TextReader reader)
    {
      this.reader = reader ?? throw new ArgumentNullException (nameof (reader));
    }

    public void Close ()
    {
      EndOfInput = true;
      end_of_json = true;
      reader.Dispose ();
    }

    private int Peek ()
    {
      if (peeked == -2)
        peeked = reader.Read ();
      return peeked;
    }

    private int Next ()
    {
      int c = Peek ();
      peeked = -2;
      // Only real characters advance position, so repeated peeks at end of input don't inflate it.
      if (c != -1)
        position++;
      return c;
    }

    private void SkipSpace ()
    {
      while (true) {
        int c = Peek ();
        // A byte order mark is skipped like whitespace wherever it appears, not only at the start.
        if (c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\uFEFF') {
          Next ();
          continue;
        }
        if (c == '/' && AllowComments) {
          Next ();
          // The character after '/' is consumed whatever it is; anything other than '/' or '*'
          // throws.
          int k = Next ();
          if (k == '/') {
            while (Peek () != -1 && Peek () != '\n') Next ();
            continue;
          }
          if (k == '*') {
            int prev = 0;
            while (true) {
              int cur = Next ();
              if (cur == -1) throw new JsonException ("Unterminated comment");
              if (prev == '*' && cur == '/') break;
              prev = cur;
            }
            continue;
          }
          throw new JsonException (k, position);
        }
        return;
      }
    }

    private void Expect (string word)
    {
      foreach (char w in word) {
        // End of input gives -1, so a cut-off literal such as "tru" throws here.
        int c = Next ();
        if (c != w) throw new JsonException (c, position);
      }
    }

    private string ReadString (int quote)
    {
      var sb = new StringBuilder ();
      while (true) {
        int c = Next ();
        if (c == -1) throw new JsonException ("Unterminated string");
        // The opening quote is the terminator, so a double quote inside a single-quoted string
        // needs no escape.
        if (c == quote) return sb.ToString ();
        if (c != '\\') {
          sb.Append ((char) c);
          continue;
        }
        int e = Next ();
        switch (e) {
          case '"': sb.Append ('"'); break;
          case '\'': sb.Append ('\''); break;
          case '\\': sb.Append ('\\'); break;
          case '/': sb.Append ('/'); break;
          case 'b': sb.Append ('\b'); break;
          case 'f': sb.Append ('\f'); break;
          case 'n': sb.Append ('\n'); break;
          case 'r': sb.Append ('\r'); break;
          case 't': sb.Append ('\t'); break;
          case 'u':
            int code = 0;
            for (int i = 0; i < 4; i++) {
              int h = Next ();
              int v = h >= '0' && h <= '9' ? h - '0' : h >= 'a' && h <= 'f' ? h - 'a' + 10 : h >= 'A' && h <= 'F' ? h - 'A' + 10 : -1;
              if (v < 0) throw new JsonException (h, position);
              code = code * 16 + v;
            }
            sb.Append ((char) code);
            break;
          default:
            throw new JsonException (e, position);
        }
      }
    }

    private void ReadNumber ()
    {
      var sb = new StringBuilder ();
      bool is_double = false;
      while (true) {
        int c = Peek ();
        // Signs are collected anywhere, so "1-2" is gathered whole and then fails all three
        // parses, which throws.
        if ((c >= '0' && c <= '9') || c == '-' || c == '+') {
          sb.Append ((char) Next ());
        } else if (c == '.' || c == 'e' || c == 'E') {
          is_double = true;
          sb.Append ((char) Next ());
        } else {
          break;
        }
      }
      string number = sb.ToString ();
      // Tries int before long before double: "2147483648" becomes Long, and "9223372036854775808"
      // falls through to Double.
      if (!is_double) {
        if (int.TryParse (number, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n_int)) {
          Token = JsonToken.Int;
          Value = n_int;
          return;
        }
        if (long.TryParse (number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n_long)) {
          Token = JsonToken.Long;
          Value = n_long;
          return;
        }
      }
      if (double.TryParse (number, NumberStyles.Float, CultureInfo.InvariantCulture, out double n_double)) {
        Token = JsonToken.Double;
        Value = n_double;
        return;
      }
      throw new JsonException ("Invalid number '" + number + "' at " + position);
    }

    /// <summary>
    /// Moves to the next token; returns false at the end of the input or of the top-level value.
    /// </summary>
    public bool Read ()
    {
      // After the top-level value, any trailing text is never read.
      if (end_of_json) {
        Token = JsonToken.None;
        Value = null;
        return false;
      }
      SkipSpace ();
      int c = Peek ();
      Value = null;
      if (c == -1) {
        // End of input with an open container is an error; at depth zero it is a normal end.
        if (ctx_stack.Count > 0)
          throw new JsonException ("Input ended inside a JSON value");
        EndOfInput = true;
        end_of_json = true;
        Token = JsonToken.None;
        return false;
      }

      bool in_object = ctx_stack.Count > 0 && ctx_stack.Peek () == Condition.InObject;
      bool in_array = ctx_stack.Count > 0 && ctx_stack.Peek () == Condition.InArray;

      if (c == '}' || c == ']') {
        Next ();
        // A closer must match the innermost container; expect_value rejects a closer that comes
        // straight after a property name.
        if ((c == '}' && !in_object) || (c == ']' && !in_array) || expect_value)
          throw new JsonException (c, position);
        ctx_stack.Pop ();
        Token = c == '}' ? JsonToken.ObjectEnd : JsonToken.ArrayEnd;
        FinishValue ();
        return true;
      }

      // A comma is consumed here and c is peeked again, so a trailing comma such as "[1,]" reaches
      // the switch with ']' and throws.
      if (after_value) {
        if (c != ',')
          throw new JsonException (c, position);
        Next ();
        SkipSpace ();
        c = Peek ();
        after_value = false;
        if (in_object) expect_name = true;
      }

      if (expect_name) {
        if (c != '"' && !(c == '\'' && AllowSingleQuotedStrings))
          throw new JsonException (c, position);
        Next ();
        Value = ReadString (c);
        SkipSpace ();
        if (Next () != ':')
          throw new JsonException ("Expected ':' after property name at " + position);
        expect_name = false;
        expect_value = true;
        Token = JsonToken.PropertyName;
        return true;
      }

      expect_value = false;
      switch (c) {
        case '{':
          Next ();
          ctx_stack.Push (Condition.InObject);
          Token = JsonToken.ObjectStart;
          SkipSpace ();
          // For "{}" expect_name stays false, so the next Read accepts '}' in the closer branch.
          expect_name = Peek () != '}';
          return true;
        case '[':
          Next ();
          ctx_stack.Push (Condition.InArray);
          Token = JsonToken.ArrayStart;
          return true;
        case '"':
        case '\'':
          if (c == '\'' && !AllowSingleQuotedStrings)
            throw new JsonException (c, position);
          Next ();
          Value = ReadString (c);
          Token = JsonToken.String;
          break;
        case 't':
          Expect ("true");
          Token = JsonToken.Boolean;
          Value = true;
          break;
        case 'f':
          Expect ("false");
          Token = JsonToken.Boolean;
          Value = false;
          break;
        case 'n':
          Expect ("null");
          Token = JsonToken.Null;
          break;
        default:
          // A leading '+' is not accepted as a number start, although ReadNumber accepts '+' after
          // the first character.
          if (c == '-' || (c >= '0' && c <= '9')) {
            ReadNumber ();
            break;
          }
          // Consumes the bad character so position points past it in the error.
          Next ();
          throw new JsonException (c, position);
      }
      FinishValue ();
      return true;
    }

    /// <summary>
    /// At depth zero the finished value was the whole document, so reading stops; otherwise a comma
    /// or closer must follow.
    /// </summary>
    private void FinishValue ()
    {
      if (ctx_stack.Count == 0) {
        end_of_json = true;
        after_value = false;
      } else {
        after_value = true;
      }
    }
  }
}
