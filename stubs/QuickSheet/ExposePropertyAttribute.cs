// Stands in for QuickSheet's ExposePropertyAttribute, which marks a property to show in Unity's inspector.
[System.AttributeUsage(System.AttributeTargets.Property)]
public class ExposePropertyAttribute : System.Attribute { }
