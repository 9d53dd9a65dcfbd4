// Engine stand-in: the attributes the project's scripts carry.
using System;
namespace UnityEngine {
 [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order){ this.order=order; } }
 /// <summary>
 /// One type only, unlike Unity, which also takes two or three.
 /// </summary>
 [AttributeUsage(AttributeTargets.Class, AllowMultiple=true)] public sealed class RequireComponent : Attribute { public Type m_Type0 { get; } public RequireComponent(Type type){ m_Type0=type; } }
}
