/*
 * Adds a new entity to the current space of the working database in its own transaction and
 * returns its ObjectId. Any exception is swallowed and becomes ObjectId.Null.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;

namespace VellaVo.C3DTools
{
	public class SMObjects
	{
		public static ObjectId addEntityToCurrentDatabase(Entity entity)
		{
			ObjectId entityId = ObjectId.Null;
			Database database = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
			try
			{
				using (Transaction transaction = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
				{
					BlockTable blockTable;
					blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;

					BlockTableRecord blockTableRecord;
					blockTableRecord = transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

					entityId = blockTableRecord.AppendEntity(entity);
					// Registers the entity with the transaction so it is committed along with it;
					// Commit has to follow both calls.
					transaction.AddNewlyCreatedDBObject(entity, true);

					transaction.Commit();
				}
			}
			catch
			{
				// An exception before Commit leaves the transaction uncommitted, so disposing it
				// rolls back the append.
				entityId = ObjectId.Null;
			}
			return entityId;
		}
	}
}
