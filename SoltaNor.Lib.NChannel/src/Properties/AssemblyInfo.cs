using SoltaNor.Core;

[assembly: NodeInfoResourceClass(typeof(SoltaNor.Lib.NChannel.Properties.Resources))]
