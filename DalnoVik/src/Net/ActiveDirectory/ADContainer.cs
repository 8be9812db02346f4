/*
 * Wraps one Active Directory container, given by its LDAP path, and lists what lies below it.
 * GetOUs walks the direct children and builds an OU for each organizational unit, with this
 * container as its parent. GetComputers and GetUsers run a paged search one level deep or over the
 * whole subtree. Those searches return AdObjectName entries tied to RootDomain, which each
 * subclass supplies.
 */
using System;
using System.Collections;
using System.DirectoryServices;


using DalnoVik.Diagnostics;

namespace DalnoVik.Net.ActiveDirectory
{
	public abstract class ADContainer
	{
		private string name;
		private string ldapPath;
		private string className;
		/// <summary>
		/// Set by GetOUs to the container whose children were listed, so Parent links lead back up.
		/// </summary>
		private ADContainer parent;

		public abstract Domain RootDomain {get;}
		
		public ADContainer(string ldapPath, string name, string className, ADContainer parent){
			this.name = name;
			this.ldapPath = ldapPath;
			this.className = className;		
			this.parent = parent;
		}

		public ADContainer Parent{
			get{return parent;}
		}
		public string Name{get{return name;}}
		public string LDAPPath{get{return ldapPath;}}
		public string ClassName{get{return className;}}
		
		
		public ArrayList GetOUs(){
			Tracer.LogEntrance();
			
			ArrayList ret = new ArrayList();
			ArrayList children = new ArrayList();
			try {
				using (DirectoryEntry thisContainer = new DirectoryEntry(LDAPPath))
				foreach (DirectoryEntry child in thisContainer.Children){
					// Every child, not just OUs, is kept so the finally block can dispose each
					// entry even when the loop throws partway.
					children.Add(child);
					if (child.SchemaClassName == "organizationalUnit"){
						try{					
							OU o = new OU(child.Path, child.Properties["Name"][0].ToString(), child.SchemaClassName.ToString(), this);
							ret.Add(o);
						} catch {
							if (Tracer.Enabled){
								Tracer.Log("Could not add OU " + child.Path.ToString() + " to collection.");
							}
						}
					}
				}
			} catch(Exception ex) {
				Logger.LogExceptionToEventLog(ex);
				Tracer.LogExit("Rethrowing exception");
				throw ex;
			} finally {
				foreach (DirectoryEntry child in children) child.Dispose();
			}
			
			Tracer.LogExit();
			return ret;
		}
		
		public ArrayList GetComputers(bool recursive)
		{
			Tracer.LogEntrance();
			
			ArrayList ret = new ArrayList();
			
			try {
				DirectoryEntry thisContainer = new DirectoryEntry(LDAPPath);			
				
				using (thisContainer)
				using (DirectorySearcher search = new DirectorySearcher(thisContainer)) {
				// A nonzero page size makes the search fetch results in pages, so containers with
				// more matches than the server's result limit still return them all.
				search.PageSize = 1000;
				search.Filter = "(objectCategory=computer)";
				if (recursive) search.SearchScope = SearchScope.Subtree;
				else search.SearchScope = SearchScope.OneLevel;
				
				using (SearchResultCollection src = search.FindAll()) {
				AdObjectName ado;
				string computerName;

				
				foreach (SearchResult comp in src){
					computerName = "";
					// Prefers the DNS host name and falls back to Name, leaving an empty string
					// when neither is set; e.g. a computer with only Name set is listed under that
					// name.
					if (ADUtils.ADPropertyExists(comp, "dNSHostName")) 
						computerName = comp.Properties["dNSHostName"][0].ToString();
					else 
						if (ADUtils.ADPropertyExists(comp, "Name")) 
							computerName = comp.Properties["Name"][0].ToString();
					
					ado = new AdObjectName(computerName, comp.Path, this.RootDomain);
					ret.Add(ado);
				}
				}
				}
			} catch {
				Tracer.LogExit("Rethrowing exception");
				throw;
			}
			
			Tracer.LogExit();
			return ret;
		}
		
		public ArrayList GetUsers(bool recursive)
		{
			Tracer.LogEntrance();

			ArrayList ret = new ArrayList();
			
			try {
				DirectoryEntry thisContainer = new DirectoryEntry(LDAPPath);
				
				using (thisContainer)
				using (DirectorySearcher search = new DirectorySearcher(thisContainer)) {
				search.PageSize = 1000;
				search.Filter = "(objectCategory=user)";
				search.PropertiesToLoad.Add("SAMAccountName");
				if (recursive) search.SearchScope = SearchScope.Subtree;
				else search.SearchScope = SearchScope.OneLevel;
				
				using (SearchResultCollection src = search.FindAll()) {
				string userName = "";
				AdObjectName ado;

				foreach (SearchResult user in src) {
					// Users without a SAMAccountName are left out rather than added with an empty
					// name.
					if (ADUtils.ADPropertyExists(user, "SAMAccountName")) {
						userName = user.Properties["SAMAccountName"][0].ToString();
						ado = new AdObjectName(userName, user.Path, this.RootDomain);
						ret.Add(ado);
					}
				}
				}
				}
			} catch {
				Tracer.LogExit("Rethrowing exception");
				throw;
			}
			
			Tracer.LogExit();
			return ret;
		}
	}
}
