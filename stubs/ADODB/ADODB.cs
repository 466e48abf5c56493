// Stand-in for ADO's interop assembly, which no registry serves: src/KNmCunid.cs imports the
// namespace and uses none of its types, so the namespace is empty.
namespace ADODB
{
}
