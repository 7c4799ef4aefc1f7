/*
 * Exposes the text analyzer's RunAnalysis command as menu item control data from CommonViewModel.
 */
using TELTATRO.AppKit;
using TELTATRO.TextAnalysisKit;

namespace TELTATRO.CatapultWpfKit
{
	public static class CatapultWpfCommands
	{
		// CATAPULT TEXT ANALYZER
		public static ControlData AnalyzerText
		{
			get
			{
				return CommonViewModel.GetControlData<RunAnalysisCommand, MenuItemData>("RunAnalysis");
			}
		}
	}
}
