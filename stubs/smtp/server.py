"""Stand-in for the mail server: SMTP on 127.0.0.1:587 on aiosmtpd. STARTTLS is required before AUTH
(LOGIN or PLAIN), which is checked against the one account in SMTP_USER and SMTP_PASSWORD; each accepted
message is saved whole as a .eml file in MAIL_DIR. Arguments: the certificate and key files."""
import logging
import os
import ssl
import sys
import threading
import time

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult


class Handler:
    async def handle_DATA(self, server, session, envelope):
        with open(os.path.join(os.environ['MAIL_DIR'], '%d.eml' % time.time_ns()), 'wb') as f:
            f.write(envelope.original_content)
        return '250 Message accepted'


def authenticate(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=auth_data.login.decode() == os.environ['SMTP_USER']
                      and auth_data.password.decode() == os.environ['SMTP_PASSWORD'], handled=False)


logging.getLogger('mail.log').setLevel(logging.ERROR)  # not its warning on each login
context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.load_cert_chain(sys.argv[1], sys.argv[2])
context.set_ciphers('DEFAULT:@SECLEVEL=0')
Controller(Handler(), hostname='127.0.0.1', port=587, tls_context=context, require_starttls=True,
           authenticator=authenticate, auth_required=True).start()
threading.Event().wait()
