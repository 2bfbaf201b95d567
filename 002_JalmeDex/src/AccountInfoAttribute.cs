/*
 * Empty marker attribute that can only be placed on fields; it carries no data.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class AccountInfoAttribute : Attribute
{
    
}
