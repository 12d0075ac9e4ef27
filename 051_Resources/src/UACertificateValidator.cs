/*
 * Extends the OPC UA CertificateValidator so that untrusted certificates are auto-accepted,
 * refused, or put to the user in a dialog, depending on the security configuration and
 * UAServerManager.PromptCertificateAccepter. The constructor hooks
 * CertificateValidator_CertificateValidation to the base CertificateValidation event, and accepted
 * certificates may be written to the trusted peer store. When ValidationTest is true,
 * Validate(chain, endpoint) runs the base's internal validation itself, reaching private base
 * members by reflection through BaseCertificateValidatorFields. In that mode it caches the leaf
 * certificate even after errors, as long as the base handler returned. The other overrides forward
 * to the base class unchanged.
 */
using System;
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Security.Certificates;
using Debugging;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using Resources.Modals;
using Expert_Server_Configuration;

namespace Resources
{
	public class UACertificateValidator : CertificateValidator
	{
        /// <summary>
        /// Wraps a CertificateValidator instance and exposes its private fields and its private
        /// HandleCertificateValidationException method by name through reflection, always against
        /// the CertificateValidator type, so these names must match the base class's private
        /// members.
        /// </summary>
        class BaseCertificateValidatorFields {
            /// <summary>
            /// Looked up on first use and shared by all wrappers. If no method of that name is
            /// found it stays null, the lookup is retried on each call, and the ?.Invoke skips the
            /// call.
            /// </summary>
            static MethodInfo m_HandleCertificateValidationException = null;
            CertificateValidator m_validator;
            public BaseCertificateValidatorFields(CertificateValidator validator) {
                this.m_validator = validator;
            }
            public SemaphoreSlim m_semaphore { get { return (SemaphoreSlim) Getfield("m_semaphore"); } set { SetField("m_semaphore", value); } }
            public Object m_callbackLock { get { return Getfield("m_callbackLock"); } set { SetField("m_callbackLock", value); } }
            public Dictionary<String, X509Certificate2> m_validatedCertificates { get { return (Dictionary<String, X509Certificate2>)Getfield("m_validatedCertificates"); } set { SetField("m_validatedCertificates", value); } }
                public void HandleCertificateValidationException(ServiceResultException se, X509Certificate2 certificate, X509Certificate2Collection chain) {
                if (m_HandleCertificateValidationException == null) {
                    var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
                    m_HandleCertificateValidationException = m_type.GetMethod("HandleCertificateValidationException", flags);
                }
                var args = new object[] { se, certificate, chain };
                // MethodInfo.Invoke wraps any exception the base method throws in a
                // TargetInvocationException, which then propagates out of Validate instead of
                // being caught as a ServiceResultException.
                m_HandleCertificateValidationException?.Invoke(m_validator, args);
            }
            static Type m_type = typeof(CertificateValidator);
            internal Object Getfield (String field_name) { return GetInstanceField(m_type, m_validator, field_name); }
            internal void SetField( String field_name, Object value) { SetInstanceField(m_type, m_validator, field_name, value); }
            internal void AddEvent (String event_name, Delegate hanlder) { AddEventField(m_type, m_validator, event_name, hanlder); }
            internal void RemoveEvent(String event_name, Delegate hanlder) { RemoveEventField(m_type, m_validator, event_name, hanlder); }
        }
        
        BaseCertificateValidatorFields m_fields;

        public bool ValidationTest { get; private set; } = false;
        public ApplicationConfiguration ApplicationConfiguration;
        static Dictionary<String, System.Reflection.FieldInfo> m_field_infos = new Dictionary<string, System.Reflection.FieldInfo>();
        static Dictionary<String, System.Reflection.EventInfo> m_event_infos = new Dictionary<string, System.Reflection.EventInfo>();
        static BindingFlags m_flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        bool m_call_base = true;
        public UACertificateValidator(ApplicationConfiguration configuration) {
            // Passing this makes the reflective accessors read and write this validator's own
            // inherited private state.
            this.m_fields = new BaseCertificateValidatorFields(this);
            base.UseValidatedCertificates = false;
			this.ApplicationConfiguration = configuration;
			// Removing before adding keeps the handler subscribed exactly once; removing a handler
			// that is not attached does nothing.
			CertificateValidation -= CertificateValidator_CertificateValidation;
			CertificateValidation += CertificateValidator_CertificateValidation;
        }

        public override Task Update(ApplicationConfiguration configuration) {
            return base.Update(configuration);
        }

        public override void Update(CertificateTrustList issuerStore, CertificateTrustList trustedStore, CertificateStoreIdentifier rejectedCertificateStore) {
            base.Update(issuerStore, trustedStore, rejectedCertificateStore);
        }

        public override Task Update(SecurityConfiguration configuration) {
            return base.Update(configuration);
        }

        public override Task UpdateCertificate(SecurityConfiguration securityConfiguration) {
            return base.UpdateCertificate(securityConfiguration);
        }

        public override void Validate(X509Certificate2Collection certificateChain) {
            base.Validate(certificateChain);
        }

        public override void Validate(X509Certificate2Collection chain, ConfiguredEndpoint endpoint)
        {
            if (this.ValidationTest)
            {
                // The first element is treated as the certificate being validated; an empty chain
                // throws here, before the semaphore is taken.
                X509Certificate2 certificate = chain[0];

                try
                {
                    try
                    {
                        // Holds the base class's own semaphore so that this validation and its
                        // cache update do not interleave with other validations using it; the
                        // finally releases it on success and on failure.
                        m_fields.m_semaphore.Wait();
                        InternalValidateAsync(chain, endpoint, default(CancellationToken))
                        .GetAwaiter().GetResult();

                        // cache the validated certificate.
                        if (!m_fields.m_validatedCertificates.ContainsKey(certificate.Thumbprint))
                        {
                            // Stores a fresh copy built from RawData under the thumbprint; a
                            // thumbprint already cached is left as it is.
                            m_fields.m_validatedCertificates[certificate.Thumbprint] = new X509Certificate2(certificate.RawData);
                        }

                        // Successful validation returns here. Only a ServiceResultException
                        // reaches the suppression path below; other exceptions propagate after the
                        // semaphore is released.
                        return;
                    }
                    finally
                    {
                        m_fields.m_semaphore.Release();
                    }
                }
                catch (ServiceResultException se)
                {
                    // Passes the error to the base handler, which may throw. If it returns, the
                    // certificate is logged as suppressed and cached below just as if it had
                    // validated.
                    m_fields.HandleCertificateValidationException(se, certificate, chain);
                    LogTrace.WriteError(24111595, (Exception)se);
                }

                try
                {
                    // The semaphore is taken again because the earlier finally already released
                    // it.
                    m_fields.m_semaphore.Wait();
                    Utils.LogCertificate(new EventId(40), "Validation errors suppressed: ", certificate);
                    LogTrace.WriteError("24111598 - Validation errors suppressed: [" + certificate.SubjectName.Name + "] " + certificate.Thumbprint);

                    // cache the validated certificate.
                    if (!m_fields.m_validatedCertificates.ContainsKey(certificate.Thumbprint))
                    {
                        m_fields.m_validatedCertificates[certificate.Thumbprint] = new X509Certificate2(certificate.RawData);
                    }
                }
                finally
                {
                    m_fields.m_semaphore.Release();
                }
            }
            else {

                // With ValidationTest false, validation is left entirely to the base class.
                base.Validate(chain, endpoint);
            }
        }

        public override Task ValidateAsync(X509Certificate2Collection certificateChain, CancellationToken ct) {
            return base.ValidateAsync(certificateChain, ct);
        }

        public override Task ValidateAsync(X509Certificate2Collection chain, ConfiguredEndpoint endpoint, CancellationToken ct) {
            return base.ValidateAsync(chain, endpoint, ct);
        }

        /// <summary>
        /// Adds the certificate to the configured rejected store unless one with the same
        /// thumbprint is already there. FindByThumbprint is waited on by blocking on Result, and
        /// any failure, including opening the store, is logged and swallowed.
        /// </summary>
        void RejectCertificate(X509Certificate2 certificate) {
			try {
				using (var certStore = ApplicationConfiguration.SecurityConfiguration.RejectedCertificateStore.OpenStore()) {
					var foundCertificate = certStore.FindByThumbprint(certificate.Thumbprint).Result;
					if (foundCertificate.Count == 0) {
						certStore.Add(certificate);
					}
				}
			} catch (Exception ex) {
				LogTrace.WriteError(24111840, $"Adding certificate: {certificate.SubjectName} [{certificate.Thumbprint}] to the certificate store failed with Error: {ex}");
			}
		}

		/// <summary>
		/// Same as RejectCertificate but for the trusted peer store, so a certificate is added at
		/// most once per thumbprint and store errors never reach the caller.
		/// </summary>
		void TrustCertificate(X509Certificate2 certificate) {
			try {
				using (var certStore = ApplicationConfiguration.SecurityConfiguration.TrustedPeerCertificates.OpenStore()) {
					var foundCertificate = certStore.FindByThumbprint(certificate.Thumbprint).Result;
					if (foundCertificate.Count == 0) {
						certStore.Add(certificate);
					}
				}
			} catch (Exception ex) {
				LogTrace.WriteError(24111838, $"Adding certificate: {certificate.SubjectName} [{certificate.Thumbprint}] to the certificate store failed with Error: {ex}");
			}
		}

		void CertificateValidator_CertificateValidation(CertificateValidator sender, CertificateValidationEventArgs e) {
			// Auto-accept takes precedence: the certificate is accepted and also written to the
			// trusted peer store without prompting.
			if (ApplicationConfiguration.SecurityConfiguration.AutoAcceptUntrustedCertificates) {
				LogTrace.WriteWarning($"{ApplicationConfiguration.ApplicationName} is set to AutoAccept certificates. This is NOT an error condition.");
				LogTrace.WriteWarning($"Adding certificate: {e.Certificate?.SubjectName} [{e.Certificate.Thumbprint}] to the certificate store.");
				e.Accept = true;
				TrustCertificate(e.Certificate);
			} else {
				// With both auto-accept and prompting off, the certificate is refused without
				// showing any UI.
				if (UAServerManager.PromptCertificateAccepter == false) {
					LogTrace.WriteImportantInfo($"CertificateAccepter is turned off, certificate: {e.Certificate.SubjectName} [{e.Certificate.Thumbprint}] will be rejected by default");
					e.Accept = false;
					return;
				}
				// The dialog is shown modally and topmost. OK accepts the certificate for this
				// validation, and it is written to the trusted store only when
				// AlwaysTrustCertificate is also set. Any other result refuses it.
				using (var ca = new CertificateAccepter(null, null, e.Certificate)) {
					ca.TopMost = true;
					if (ca.ShowDialog() == DialogResult.OK) {
						if (ca.AlwaysTrustCertificate) {
							TrustCertificate(e.Certificate);
						}
						e.Accept = true;
					} else {
						e.Accept = false;
					}
				}
			}
		}

        /// <summary>
        /// Caches FieldInfo by field name alone, not by type. A name the type lacks caches null, so
        /// GetValue then throws NullReferenceException on this and every later call.
        /// </summary>
        internal static Object GetInstanceField(Type type, Object instance, String field_name) {
            if (!m_field_infos.ContainsKey(field_name))
                m_field_infos[field_name] = type.GetField(field_name, m_flags);
            return m_field_infos[field_name].GetValue(instance);
        }
        internal static void SetInstanceField (Type type, Object instance, String field_name, Object value) {
            if (!m_field_infos.ContainsKey(field_name))
                m_field_infos[field_name] = type.GetField(field_name, m_flags);
            m_field_infos[field_name].SetValue(instance, value);
        }
        /// <summary>
        /// EventInfo is cached by name the same way; a missing event caches null, and the add and
        /// remove helpers below then silently do nothing.
        /// </summary>
        internal static System.Reflection.EventInfo GetEventField(Type type, String event_name) {
            if (!m_event_infos.ContainsKey(event_name))
                m_event_infos[event_name] = type.GetEvent(event_name, m_flags);
            return m_event_infos[event_name];
        }
        internal static void AddEventField (Type type, Object instance, String event_name, Delegate handler) {
            GetEventField(type, event_name)?.AddEventHandler(instance, handler);
        }
        internal static void RemoveEventField (Type type, Object instance, String event_name, Delegate handler) {
            GetEventField(type, event_name)?.RemoveEventHandler(instance, handler);
        }
        
    }
}
