using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Dramelia.Tests
{
    public class JoinsScanTmp
    {
        [Fact]
        public void ListHiddenVirtuals()
        {
            var sb = new System.Text.StringBuilder();
            Type[] types;
            try { types = typeof(GbModel).Assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in types)
            {
                if (t.BaseType == null) continue;
                foreach (MethodInfo m in t.GetMethods(F))
                {
                    if (m.IsSpecialName) continue;
                    if (m.GetBaseDefinition() != m) continue;
                    Type[] ps = m.GetParameters().Select(p => p.ParameterType).ToArray();
                    MethodInfo b = null;
                    try { b = t.BaseType.GetMethod(m.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ps, null); } catch (AmbiguousMatchException) { }
                    if (b != null && b.IsVirtual && !b.IsFinal)
                        sb.AppendLine(t.FullName + "." + m.Name + "(" + string.Join(",", ps.Select(p => p.Name)) + ") hides " + b.DeclaringType.Name);
                }
                foreach (PropertyInfo p in t.GetProperties(F))
                {
                    MethodInfo g = p.GetGetMethod(true) ?? p.GetSetMethod(true);
                    if (g == null || g.GetBaseDefinition() != g) continue;
                    PropertyInfo bp = null;
                    try { bp = t.BaseType.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); } catch (AmbiguousMatchException) { }
                    MethodInfo bg = bp == null ? null : (bp.GetGetMethod(true) ?? bp.GetSetMethod(true));
                    if (bg != null && bg.IsVirtual && !bg.IsFinal)
                        sb.AppendLine(t.FullName + "." + p.Name + " (property) hides " + bp.DeclaringType.Name);
                }
            }
            File.WriteAllText("/tmp/joins-hidden.txt", sb.ToString());
        }
    }
}
