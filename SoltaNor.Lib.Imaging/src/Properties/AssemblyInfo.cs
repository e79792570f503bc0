using SoltaNor.Core;

[assembly: NodeInfoResourceClass(typeof(SoltaNor.Lib.Imaging.Properties.Resources))]
