/*
 * The tests reach the composer's internal model members (compile, add, copy/move, undo) as its view models do.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MCManager.Tests")]
