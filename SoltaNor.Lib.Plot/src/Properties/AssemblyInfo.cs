using SoltaNor.Core;

[assembly: NodeInfoResourceClass(typeof(SoltaNor.Lib.Plot.Properties.Resources))]
