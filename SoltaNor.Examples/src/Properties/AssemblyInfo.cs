using SoltaNor.Core;

// Node captions, groups and descriptions of this library come from its resources.
[assembly: NodeInfoResourceClass(typeof(SoltaNor.Examples.Properties.Resources))]
