// Example: the public calls of the vault library 018 (Seagull.Librarian.Core): vault paths,
// the properties a caller can request, then Connect/MakeDirectory/Put/Get/GetFileHistory on the
// vault database. That database is SQL Server (schema: 018_SeagullLibrarianCore/sql/vault-schema.sql),
// which does not run here, so the example stops at Connect and says so.
// Run: mono Seagull.Librarian.Core.Example.exe
using System;
using System.Linq;
using System.Text;
using Seagull.Librarian.Core;

namespace Seagull.Librarian.Core.Example
{
    internal static class Program
    {
        private static int Main()
        {
            // Vault paths: lib://folder/file, '..' resolved, parent and root.
            var path = new NodeString("lib://Labels/Old/../Shipping.btw");
            Console.WriteLine("path: {0} ({1} segments, file {2})", path.Path, path.Segments, path.LastSegment);
            Console.WriteLine("parent: {0}", Vault.GetParentPath(path.Path));
            Console.WriteLine("root: {0} is root: {1}", NodeString.Root, NodeString.IsRoot(NodeString.Root));

            // What Get returns when no properties are named (everything but content and preview).
            var defaults = Vault.DefaultRequestedProperties().Distinct().ToList();
            Console.WriteLine("default properties: {0}", string.Join(", ", defaults));

            // A new revision is described by a property bag.
            var revision = new VaultItem { Comment = "First version", FileData = Encoding.UTF8.GetBytes("label") };

            try
            {
                Vault.Connect();
                Vault.MakeDirectory("lib://Labels");
                Vault.Put(path.Path, revision);
                VaultItem item = Vault.Get(path.Path, VaultItem.Property.Revision, VaultItem.Property.Comment);
                Console.WriteLine("stored revision {0}: {1}", item.Revision, item.Comment);
                foreach (VaultItem change in Vault.GetFileHistory(path.Path))
                    Console.WriteLine("  {0} {1} {2}", change.Transaction, change[VaultItem.Property.TransactionType], change.Comment);
                return 0;
            }
            catch (VaultException ex)
            {
                Console.WriteLine("vault: {0} ({1})", ex.Message, ex.ExceptionCode);
                Console.WriteLine("The vault database is SQL Server, which is not available here; the example stops at Connect.");
                return 0;
            }
        }
    }
}
