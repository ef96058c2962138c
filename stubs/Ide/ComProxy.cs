// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio.
// Turns a plain class holding only the called members into a large interop interface (DTE, IVsUIShell,
// IVsTextView, ...): a call goes to the public member of the same name (properties arrive as get_X,
// events as add_X), out and ref values come back through the ReturnMessage, anything else throws
// NotImplementedException. One object may answer several interfaces (IRemotingTypeInfo.CanCastTo).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace CalteBex.Ide
{
    public class ComProxy : RealProxy, IRemotingTypeInfo
    {
        readonly object m_target;
        readonly Type[] m_interfaces;
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        ComProxy(object target, Type[] interfaces) : base(interfaces[0])
        {
            m_target = target;
            m_interfaces = interfaces;
        }

        /// <summary>The object as the given interfaces; the first is the one returned.</summary>
        public static T Wrap<T>(object target, params Type[] more) where T : class
        {
            return (T)Wrap(target, new[] { typeof(T) }.Concat(more).ToArray());
        }

        public static object Wrap(object target, params Type[] interfaces)
        {
            return new ComProxy(target, interfaces).GetTransparentProxy();
        }

        /// <summary>The plain object behind a wrapped one, or the object itself.</summary>
        public static object Unwrap(object o)
        {
            if (o != null && RemotingServices.IsTransparentProxy(o))
            {
                var proxy = RemotingServices.GetRealProxy(o) as ComProxy;
                if (proxy != null)
                    return proxy.m_target;
            }
            return o;
        }

        public string TypeName
        {
            get { return m_interfaces[0].FullName; }
            set { }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType == typeof(object) || m_interfaces.Any(i => fromType.IsAssignableFrom(i));
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            MethodInfo target = Find(method);
            if (target == null)
                return new ReturnMessage(new NotImplementedException(method.DeclaringType.Name + "." + method.Name), call);
            try
            {
                object ret = target.Invoke(target.DeclaringType.IsInstanceOfType(m_target) ? m_target : this, args);
                return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }

        MethodInfo Find(MethodInfo method)
        {
            Type type = m_target.GetType();
            string key = type.FullName + "|" + method.DeclaringType.FullName + "." + method.Name + "/" + method.GetParameters().Length;
            lock (s_methods)
            {
                MethodInfo found;
                if (!s_methods.TryGetValue(key, out found))
                {
                    int count = method.GetParameters().Length;
                    found = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(m => m.Name == method.Name && m.GetParameters().Length == count);
                    if (found == null && method.DeclaringType == typeof(object))
                        found = method;
                    s_methods[key] = found;
                }
                return found;
            }
        }
    }
}
