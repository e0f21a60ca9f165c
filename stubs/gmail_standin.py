#!/usr/bin/env python3
"""Stand-in for Gmail's IMAP and POP3 servers, which can't be reached here, to run and test the program.

python3 gmail_standin.py MAILDIR USER PASSWORD serves MAILDIR on 127.0.0.1, IMAP on 993 and POP3 on 995,
both over TLS with a self-signed certificate for localhost, until killed. Each folder under MAILDIR is a
mailbox (INBOX, [Gmail]/All Mail, ...); each *.eml file in it a message, in file-name order, UID = position.
\\Seen flags live in memory. POP3 serves INBOX; a user name prefixed with Gmail's "recent:" lists only the
messages whose Date lies within the last 30 days."""
import email, email.utils, os, re, socketserver, ssl, subprocess, sys, tempfile, threading, time

SPECIAL = {'all mail': '\\All', 'sent mail': '\\Sent', 'drafts': '\\Drafts', 'trash': '\\Trash', 'spam': '\\Junk'}


class Mailbox:
    def __init__(self, name, path, has_children):
        files = sorted(f for f in os.listdir(path) if f.endswith('.eml'))
        self.name = name
        self.messages = [re.sub(rb'\r?\n', b'\r\n', open(os.path.join(path, f), 'rb').read()) for f in files]
        self.flags = [set() for _ in files]
        self.noselect = has_children and not files
        self.attributes = ['\\HasChildren' if has_children else '\\HasNoChildren'] + (['\\Noselect'] if self.noselect else [])
        self.attributes += [SPECIAL[n] for n in SPECIAL if name.lower().endswith('/' + n)]

    def has_attachment(self, i):
        return any(part.get_content_disposition() == 'attachment' for part in email.message_from_bytes(self.messages[i]).walk())

    def matches(self, i, criteria):
        """Gmail's X-GM-RAW words: has:attachment, is:unread, is:read, in:NAME; any other word is text."""
        for word in criteria.replace('(', ' ').replace(')', ' ').lower().split():
            if word == 'has:attachment':
                ok = self.has_attachment(i)
            elif word in ('is:unread', 'is:read'):
                ok = ('\\Seen' in self.flags[i]) == (word == 'is:read')
            elif word.startswith('in:'):
                ok = word[3:] in self.name.lower().split('/')[-1]
            else:
                ok = word in self.messages[i].decode('latin-1').lower()
            if not ok:
                return False
        return True


def load(maildir):
    boxes = {}
    for path, dirs, files in os.walk(maildir):
        name = os.path.relpath(path, maildir).replace(os.sep, '/')
        if name != '.':
            boxes[name.upper() if name.upper() == 'INBOX' else name] = Mailbox(name, path, bool(dirs))
    return boxes


def parse(data):
    """IMAP command tokens: atoms (brackets kept whole), quoted strings, literals and parenthesised lists."""
    stack = [[]]
    i = 0
    while i < len(data):
        c = data[i:i + 1]
        if c in b' \r\n':
            i += 1
        elif c == b'(':
            stack[-1].append([])
            stack.append(stack[-1][-1])
            i += 1
        elif c == b')':
            stack.pop()
            i += 1
        elif c == b'"':
            m = re.compile(rb'"((?:[^"\\]|\\.)*)"').match(data, i)
            stack[-1].append(re.sub(rb'\\(.)', rb'\1', m.group(1)).decode())
            i = m.end()
        elif c == b'{':
            m = re.compile(rb'\{(\d+)\+?\}\r\n').match(data, i)
            stack[-1].append(data[m.end():m.end() + int(m.group(1))].decode())
            i = m.end() + int(m.group(1))
        else:
            m = re.compile(rb'[^ ()\r\n\[]*(\[[^\]]*\])?[^ ()\r\n]*').match(data, i)
            stack[-1].append(m.group().decode())
            i = m.end()
    return stack[0]


def numbers(sequence, count):
    result = []
    for part in sequence.split(','):
        first, _, last = part.partition(':')
        first, last = [count if n == '*' else int(n) for n in (first, last or first)]
        result += range(min(first, last), max(first, last) + 1)
    return [n for n in result if 1 <= n <= count]


def quote(text):
    return '"' + text.replace('\\', '\\\\').replace('"', '\\"') + '"'


class Handler(socketserver.StreamRequestHandler):
    def setup(self):
        self.request.do_handshake()
        super().setup()

    def send(self, line):
        self.wfile.write((line.encode() if isinstance(line, str) else line) + b'\r\n')
        self.wfile.flush()

    def login(self, user, password):
        return user == self.server.user and password == self.server.password


class ImapHandler(Handler):
    def handle(self):
        self.user = self.box = None
        self.send('* OK Gmail stand-in ready')
        while True:
            data = self.rfile.readline()
            literal = re.search(rb'\{(\d+)(\+?)\}\r\n$', data)
            while literal:
                if not literal.group(2):
                    self.send('+ go ahead')
                data += self.rfile.read(int(literal.group(1))) + self.rfile.readline()
                literal = re.search(rb'\{(\d+)(\+?)\}\r\n$', data)
            if not data:
                return
            tag, *words = parse(data)
            split = 2 if words[0].upper() == 'UID' else 1
            command, args = ' '.join(word.upper() for word in words[:split]), words[split:]
            method = getattr(self, command.replace(' ', '_').replace('-', '_'), None)
            if method is None or (self.user is None and command not in ('CAPABILITY', 'LOGIN', 'NOOP', 'LOGOUT')):
                self.send(tag + ' BAD unknown command or state')
                continue
            try:
                with self.server.lock:
                    result = method(*args)
            except Exception as error:
                result = 'BAD ' + str(error)
            self.send(tag + ' ' + result)
            if command == 'LOGOUT':
                return

    def CAPABILITY(self):
        self.send('* CAPABILITY IMAP4rev1')
        return 'OK CAPABILITY completed'

    def NOOP(self):
        return 'OK NOOP completed'

    def LOGOUT(self):
        self.send('* BYE logging out')
        return 'OK LOGOUT completed'

    def LOGIN(self, user, password):
        if not self.login(user, password):
            return 'NO [AUTHENTICATIONFAILED] Invalid credentials'
        self.user = user
        return 'OK LOGIN completed'

    def LIST(self, reference, pattern):
        if pattern == '':
            self.send('* LIST (\\Noselect) "/" ""')
        regex = re.escape(reference + pattern).replace('\\*', '.*').replace('%', '[^/]*')
        for name, box in self.server.boxes.items():
            if re.fullmatch(regex, name, re.I if name == 'INBOX' else 0):
                self.send('* LIST (%s) "/" %s' % (' '.join(box.attributes), quote(name)))
        return 'OK LIST completed'

    def SELECT(self, name, readonly=False):
        box = self.server.boxes.get(name.upper() if name.upper() == 'INBOX' else name)
        if box is None or box.noselect:
            self.box = None
            return 'NO no such mailbox'
        self.box, self.readonly = box, readonly
        count = len(box.messages)
        for line in ('* FLAGS (\\Seen)', '* OK [PERMANENTFLAGS (\\Seen)] flags', '* %d EXISTS' % count, '* 0 RECENT',
                     '* OK [UIDVALIDITY 1] UIDs valid', '* OK [UIDNEXT %d] next UID' % (count + 1)):
            self.send(line)
        return 'OK [%s] opened' % ('READ-ONLY' if readonly else 'READ-WRITE')

    def EXAMINE(self, name):
        return self.SELECT(name, True)

    def UID_SEARCH(self, *criteria):
        found = range(len(self.box.messages))
        criteria = list(criteria)
        while criteria:
            key = criteria.pop(0).upper()
            if key == 'X-GM-RAW':
                words = criteria.pop(0)
                found = [i for i in found if self.box.matches(i, words)]
            elif key in ('SEEN', 'UNSEEN'):
                found = [i for i in found if ('\\Seen' in self.box.flags[i]) == (key == 'SEEN')]
            elif key != 'ALL':
                return 'BAD unsupported search key ' + key
        self.send(' '.join(['* SEARCH'] + [str(i + 1) for i in found]))
        return 'OK SEARCH completed'

    def UID_FETCH(self, sequence, items):
        items = [item.upper() for item in (items if isinstance(items, list) else [items])]
        for n in numbers(sequence, len(self.box.messages)):
            message, flags = self.box.messages[n - 1], self.box.flags[n - 1]
            parts = [b'UID %d' % n]
            for item in items:
                if item == 'BODY[]' and not self.readonly:
                    flags.add('\\Seen')
                if item in ('BODY[]', 'BODY.PEEK[]'):
                    parts.append(b'BODY[] {%d}\r\n' % len(message) + message)
                elif item == 'RFC822.SIZE':
                    parts.append(b'RFC822.SIZE %d' % len(message))
                elif item != 'UID' and item != 'FLAGS':
                    return 'BAD unsupported fetch item ' + item
            if 'FLAGS' in items or 'BODY[]' in items:
                parts.insert(1, ('FLAGS (%s)' % ' '.join(sorted(flags))).encode())
            self.send(b'* %d FETCH (' % n + b' '.join(parts) + b')')
        return 'OK FETCH completed'

    def UID_STORE(self, sequence, action, flags):
        if self.readonly:
            return 'NO mailbox is read-only'
        for n in numbers(sequence, len(self.box.messages)):
            current = self.box.flags[n - 1]
            if action.upper().startswith('+'):
                current.update(flags)
            else:
                current.difference_update(flags)
            if not action.upper().endswith('.SILENT'):
                self.send('* %d FETCH (UID %d FLAGS (%s))' % (n, n, ' '.join(sorted(current))))
        return 'OK STORE completed'


class PopHandler(Handler):
    def handle(self):
        user, listed, deleted = None, None, set()
        self.send('+OK Gmail stand-in ready')
        while True:
            line = self.rfile.readline()
            if not line:
                return
            command, _, argument = line.decode().strip().partition(' ')
            command = command.upper()
            if command == 'CAPA':
                self.send('+OK\r\nUSER\r\nUIDL\r\n.')
            elif command == 'USER':
                user = argument
                self.send('+OK send PASS')
            elif command == 'PASS':
                name = user[len('recent:'):] if user and user.startswith('recent:') else user
                if not self.login(name, argument):
                    self.send('-ERR [AUTH] Username and password not accepted.')
                    continue
                with self.server.lock:
                    inbox = self.server.boxes['INBOX']
                    listed = [i for i in range(len(inbox.messages)) if i not in self.server.popped and
                              (name == user or self.recent(inbox.messages[i]))]
                    messages = [inbox.messages[i] for i in listed]
                self.send('+OK welcome')
            elif command == 'QUIT':
                if listed is not None:
                    with self.server.lock:
                        self.server.popped.update(listed[n - 1] for n in deleted)
                self.send('+OK bye')
                return
            elif listed is None:
                self.send('-ERR log in first')
            elif command == 'STAT':
                self.send('+OK %d %d' % (len(messages), sum(len(m) for m in messages)))
            elif command in ('LIST', 'UIDL'):
                value = (lambda n: len(messages[n - 1])) if command == 'LIST' else (lambda n: str(listed[n - 1] + 1))
                if argument:
                    self.send('+OK %s %s' % (argument, value(int(argument))))
                else:
                    self.send('+OK\r\n' + ''.join('%d %s\r\n' % (n, value(n)) for n in range(1, len(messages) + 1)) + '.')
            elif command == 'RETR':
                message = messages[int(argument) - 1]
                self.send(b'+OK %d octets\r\n' % len(message) + re.sub(rb'(?m)^\.', b'..', message) + b'\r\n.')
            elif command == 'DELE':
                deleted.add(int(argument))
                self.send('+OK marked')
            elif command == 'RSET':
                deleted.clear()
                self.send('+OK reset')
            elif command == 'NOOP':
                self.send('+OK')
            else:
                self.send('-ERR unknown command')

    @staticmethod
    def recent(message):
        date = email.message_from_bytes(message)['Date']
        return date is not None and time.time() - email.utils.parsedate_to_datetime(date).timestamp() < 30 * 86400


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True

    def get_request(self):
        sock, address = self.socket.accept()
        return self.context.wrap_socket(sock, server_side=True, do_handshake_on_connect=False), address


def main(maildir, user, password):
    folder = tempfile.mkdtemp()
    key, cert = os.path.join(folder, 'key.pem'), os.path.join(folder, 'cert.pem')
    subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-keyout', key, '-out', cert,
                    '-days', '2', '-subj', '/CN=localhost'], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    boxes, lock, popped = load(maildir), threading.RLock(), set()
    for port, handler in ((993, ImapHandler), (995, PopHandler)):
        server = Server(('127.0.0.1', port), handler)
        server.context, server.user, server.password, server.boxes, server.lock, server.popped = context, user, password, boxes, lock, popped
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print('serving IMAP on 993 and POP3 on 995', flush=True)
    threading.Event().wait()


if __name__ == '__main__':
    main(*sys.argv[1:4])
