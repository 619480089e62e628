/*
 * Adds a component named by a TreeItem's id to a GameObject and fills its public fields or
 * properties from the TreeItem's non-attribute children, matching each child's id to a member
 * name. For each child setFieldOn is tried first, and setPropertyOn only when no field matched.
 * Both choose which Value accessor to read from the member type's TypeCode and fall back to
 * Value's generic GetValue for the remaining codes. analyseComponent is a separate debug-build
 * helper that logs a component's reflected members.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Reflection;

public class TreeItemToMono : TreeItem
{
    /// <summary>
    /// The two-argument form passes false, so an existing component with that name is reused rather
    /// than a second one being added.
    /// </summary>
    public static void createMonoBehaviorOnObjectFromTreeItem(GameObject objectToAddScriptTo, TreeItem scriptInfo)
    {
        createMonoBehaviorOnObjectFromTreeItem(objectToAddScriptTo, scriptInfo, false);
    }

    /// <summary>
    /// Creates the mono behavior on object from tree item.
    /// </summary>
    /// <param name="objectToAddScriptTo">Object to add script to.</param>
    /// <param name="scriptInfo">Script info.</param>
    public static void createMonoBehaviorOnObjectFromTreeItem(GameObject objectToAddScriptTo, TreeItem scriptInfo, bool ifAlreadyExistsDoDuplicate)
    {
        // With ifAlreadyExistsDoDuplicate true the lookup is skipped and a new component is always
        // added; otherwise an existing one is reused and only the members named by the children
        // are overwritten.
        Component script = ifAlreadyExistsDoDuplicate ? null : objectToAddScriptTo.GetComponent(scriptInfo.getId());
        if (script == null)
        {
            script = objectToAddScriptTo.AddComponent(scriptInfo.getId());
            if (script == null)
            {
                // Debug.isDebugBuild is true in the editor and development builds, so this warning
                // and the other logs here do not appear in release builds.
                if (Debug.isDebugBuild)
                    Debug.LogWarning("MonoBehavior script [" + scriptInfo.getId() + "] does not exist in namespace.");
                return;
            }
        }

        // Children that match neither a field nor a property are passed over, leaving only
        // debug-build log lines.
        foreach (TreeItem fieldInfo in scriptInfo.items)
        {
            if (fieldInfo.isAttribute)
                continue;

            // When a public field with this id exists it is set and the property lookup is
            // skipped, so a field and a property of the same name never both receive the value.
            if (setFieldOn(script, fieldInfo, scriptInfo.getId()))
            {
                continue;
            }


            // if one of the above is found - no point in looking for the other
            if (setPropertyOn(script, fieldInfo, scriptInfo.getId()))
            {
                continue;
            }
        }

    }

    /// <summary>
    /// Returns false when no public property has the child's id or its current value cannot be
    /// read, and true once a value has been set.
    /// </summary>
    private static bool setPropertyOn(Component script, TreeItem propertyInfoTreeItem, string scriptId)
    {
        PropertyInfo propertyInfo = script.GetType().GetProperty(propertyInfoTreeItem.getId());
        if (propertyInfo == null)
        {
            if (Debug.isDebugBuild)
                Debug.Log("Property [" + propertyInfoTreeItem.getId() + "] not found on MonoBehavior script [" + scriptId + "]");
            return false;
        }

        Type fieldType = null;
        // The type comes from the current value's runtime type rather than the declared property
        // type, so the getter must run. Any exception lands in the catch and the property stays
        // unset, including one from calling GetType on a null current value.
        try { fieldType = propertyInfo.GetValue(script,null).GetType(); }
        catch { if (Debug.isDebugBuild)
                Debug.Log("Indexed properties are currently not supported.");
                return false;
        }
        // TypeCode groups primitives: an int property gives Int32 and a long gives Int64, and both
        // read Value.Int.
        TypeCode fieldTypeCode = Type.GetTypeCode(fieldType);

        switch (fieldTypeCode)
        {
            case TypeCode.Boolean: propertyInfo.SetValue(script, propertyInfoTreeItem.Value.Bool, null); if (Debug.isDebugBuild) Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]"); return true;

            case TypeCode.Char:
            // Char shares the String branch, so both read Value.String.
            case TypeCode.String: propertyInfo.SetValue(script, propertyInfoTreeItem.Value.String, null); if (Debug.isDebugBuild) Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]"); return true;

            case TypeCode.Double:
            case TypeCode.Decimal:
            // Double, Decimal and Single all read Value.Float.
            case TypeCode.Single: propertyInfo.SetValue(script, propertyInfoTreeItem.Value.Float, null); if (Debug.isDebugBuild) Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]"); return true;

            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int64:
            case TypeCode.UInt64: propertyInfo.SetValue(script, propertyInfoTreeItem.Value.Int, null); if (Debug.isDebugBuild) Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]"); return true;

            default:
                // Remaining codes, such as Object for a Vector3 or the unlisted Byte and SByte,
                // call Value.GetValue closed over the member type. This needs GetValue to be the
                // single method of that name on Value, generic and parameterless, because it is
                // invoked with no arguments.
                MethodInfo method = typeof(Value).GetMethod("GetValue");
                MethodInfo generic = method.MakeGenericMethod(fieldType);

                propertyInfo.SetValue(script, generic.Invoke(propertyInfoTreeItem.Value, null), null);
                if (Debug.isDebugBuild) Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
                return true;
        }

    }

    /// <summary>
    /// Uses the same TypeCode dispatch as setPropertyOn, but the type comes from the declared
    /// FieldType, so no getter runs and a field currently holding null can still be set.
    /// </summary>
    private static bool setFieldOn(Component script, TreeItem fieldInfoTreeItem, string scriptId)
    {

        FieldInfo fieldInfo = script.GetType().GetField(fieldInfoTreeItem.getId());
        if (fieldInfo == null)
        {
            if (Debug.isDebugBuild)
                Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] not found on MonoBehavior script [" + scriptId + "]");
            return false;
        }

        // A public field of type int maps to TypeCode.Int32, and the switch then hands it
        // Value.Int.
        Type fieldType = fieldInfo.FieldType;
        TypeCode fieldTypeCode = Type.GetTypeCode(fieldType);

        switch (fieldTypeCode)
        {
            case TypeCode.Boolean: fieldInfo.SetValue(script, fieldInfoTreeItem.Value.Bool); if (Debug.isDebugBuild) Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]"); return true;

            case TypeCode.Char:
            case TypeCode.String: fieldInfo.SetValue(script, fieldInfoTreeItem.Value.String); if (Debug.isDebugBuild) Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]"); return true;

            case TypeCode.Double:
            case TypeCode.Decimal:
            case TypeCode.Single: fieldInfo.SetValue(script, fieldInfoTreeItem.Value.Float); if (Debug.isDebugBuild) Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]"); return true;

            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int64:
            case TypeCode.UInt64: fieldInfo.SetValue(script, fieldInfoTreeItem.Value.Int); if (Debug.isDebugBuild) Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]"); return true;

            default:
                // Same generic fallback as in setPropertyOn, with the same requirements on
                // Value.GetValue.
                MethodInfo method = typeof(Value).GetMethod("GetValue");
                MethodInfo generic = method.MakeGenericMethod(fieldType);
                fieldInfo.SetValue(script, generic.Invoke(fieldInfoTreeItem.Value, null));
                if (Debug.isDebugBuild) Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
                return true;
        }
    }

    /// <summary>
    /// In debug builds, logs the counts and names of a component's public fields, properties,
    /// members and methods; in other builds it returns at once.
    /// </summary>
    public static void analyseComponent(Component script)
    {
        if (!Debug.isDebugBuild)
            return;

        Debug.Log("******************* Component Name: " + script.GetType().Name + "*************************");
        Debug.Log("+++++++++++ Number of fields on script = " + script.GetType().GetFields().Length + "+++++++++++");
        foreach (FieldInfo fieldInfo in script.GetType().GetFields())
        {
            Debug.Log("Field [" + fieldInfo.Name + "] was found on script [" + script.GetType().Name + "]");
        }

        Debug.Log("+++++++++++ Number of properties on script = " + script.GetType().GetProperties().Length + "+++++++++++");
        foreach (PropertyInfo info in script.GetType().GetProperties())
        {
            Debug.Log("Property [" + info.Name + "] was found on script [" + script.GetType().Name + "]");

        }


        Debug.Log("+++++++++++ Number of members on script = " + script.GetType().GetMembers().Length + "+++++++++++");
        // GetMembers also includes the fields, properties and methods listed above, so those names
        // are logged a second time here.
        foreach (MemberInfo memberInfo in script.GetType().GetMembers())
        {
            Debug.Log("Member [" + memberInfo.Name + "] was found on script [" + script.GetType().Name + "]");
        }

        Debug.Log("+++++++++++ Number of methods on script = " + script.GetType().GetMethods().Length + "+++++++++++");
        foreach (MethodInfo methodInfo in script.GetType().GetMethods())
        {
            Debug.Log("Method [" + methodInfo.Name + "] was found on script [" + script.GetType().Name + "]");
        }
    }
}
