/*
 * Holds a delegate that maps a repository node to a test result.
 */
using System;

namespace Seagull.Librarian.Core.Filter
{
    class Test
    {
        internal Func<RepositoryNode, TestResult> test;

        internal Test(Func<RepositoryNode, TestResult> f)
        {
            test = f;
        }
    }
}
