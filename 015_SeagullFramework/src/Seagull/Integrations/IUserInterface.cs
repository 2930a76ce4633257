/*
 * Declares a single entry point that runs a named operation with variable arguments and returns an
 * untyped result.
 */
using System;

namespace Seagull.Integrations
{
    public interface IUserInterface
    {
        Object ExecuteOperation(String operationName, params Object[] args);
    }
}
