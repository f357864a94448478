using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


using MCManager;
using MCManager.Helpers;
using MCManager.Models;

using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;

namespace MCSettings.ViewModels
{
}
