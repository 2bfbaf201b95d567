/*
 * Carries one close delegate, an Action that takes no arguments.
 */
using System;

namespace FENNERA.Executor
{
    public class AdResult
    {
        public Action close;
    }
}
