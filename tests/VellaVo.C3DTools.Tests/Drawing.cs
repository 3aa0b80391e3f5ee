/*
 * Base class for every test class here: its constructor rebuilds the sample drawing before each
 * test, so no test sees another's edits. Its helpers turn sample object names into handles or ids
 * and open them read-only.
 */
using Autodesk.AutoCAD.DatabaseServices;
using VellaVo.C3DTools.Example;
using Xunit;

// The tests share one drawing: each starts a new sample drawing, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VellaVo.C3DTools.Tests
{
    public abstract class DrawingTest
    {
        /// <summary>
        /// Host runs a LISP expression or command name and returns what it printed, as text, which
        /// the tests compare.
        /// </summary>
        protected readonly CommandLine Host = new CommandLine();

        protected DrawingTest()
        {
            SampleDrawing.Build();
        }

        protected static string H(string name)
        {
            return SampleDrawing.Handle(name);
        }

        protected static T Open<T>(string name) where T : DBObject
        {
            return Open<T>(SampleDrawing.Id(name));
        }

        protected static T Open<T>(ObjectId id) where T : DBObject
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                return (T)tr.GetObject(id, OpenMode.ForRead);
            }
        }
    }
}
