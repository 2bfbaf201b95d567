/*
 * Holds a reflected member, whether that member is a field, and its type.
 */
using System;
using System.Reflection;

namespace FENNERA.LitJson {

  internal struct PropertyMetadata {
    public MemberInfo Info;
    public bool IsField;
    public Type Type;
  }
}
