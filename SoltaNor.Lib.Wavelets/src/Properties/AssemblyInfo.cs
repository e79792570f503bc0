using SoltaNor.Core;

[assembly: NodeInfoResourceClass(typeof(SoltaNor.Lib.Wavelets.Properties.Resources))]
