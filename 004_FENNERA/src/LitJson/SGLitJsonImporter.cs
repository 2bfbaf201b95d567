/*
 * Delegate shapes for functions that convert an input object into a value, one of which is also
 * given a target type.
 */
using System;

namespace FENNERA.LitJson {
  internal delegate object ImporterFunc (object input);
  public delegate TValue ImporterFunc<TJson, TValue> (TJson input);

  public delegate object ImporterGenerFunc(object input, Type type);
}
