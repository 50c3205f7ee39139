/*
 * Narrows the base FileNameEditor's open-file dialog to .skf files and gives it its own title.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace NorbeRel
{
	public class SkinFileNameEditor : FileNameEditor
	{
		public SkinFileNameEditor()
		{
		}
	
		protected override void InitializeDialog(OpenFileDialog openFile)
		{
			openFile.Filter = "SyraVia file (*.skf)|*.skf||";
			openFile.Title = "Open SyraVia file";
		}
	}
}
