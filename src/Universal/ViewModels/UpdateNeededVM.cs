/*
 * Reloads the configuration attributes through the current shell, when there is one, while
 * IsWorking is set. Loading always returns true.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace Universal.ViewModels;

public class UpdateNeededVM : BaseVM {
	public UpdateNeededVM() { }

	protected override async Task<bool> _LoadData() {
		IsWorking = true;
		if (_currentShell != null) {
			await _currentShell.LoadConfigurationAttributes();
		}
		IsWorking = false;

        return true;
	}
}
