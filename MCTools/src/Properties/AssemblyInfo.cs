/*
 * The tests enter a watched register as the register watcher's view does (its internal checks).
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MCManager.Tests")]
